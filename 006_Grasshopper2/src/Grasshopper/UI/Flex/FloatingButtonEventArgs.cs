using System;

namespace Grasshopper.UI.Flex
{
    /// <summary>
    /// Represents the event of a FloatingButton property changing.
    /// </summary>
    public sealed class FloatingButtonEventArgs<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FloatingButtonEventArgs{T}"/> class.
        /// </summary>
        /// <param name="button">The floating button affected.</param>
        public FloatingButtonEventArgs(FloatingButton button, T oldValue, T newValue)
        {
            // The button is required; old and new values may be null or default.
            if (button == null) throw new ArgumentNullException(nameof(button));

            Button = button;
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// Gets the floating button affected.
        /// </summary>
        public FloatingButton Button { get; }

        /// <summary>
        /// The value before the change; for a first MakeNumeric call this is null.
        /// </summary>
        public T OldValue { get; }
        public T NewValue { get; }
    }
}
