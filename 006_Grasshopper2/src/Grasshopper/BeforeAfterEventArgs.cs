using System;

namespace Grasshopper
{

    /// <summary>
    /// Using in change before-after event handling.
    /// </summary>
    public class BeforeAfterEventArgs<TOwner, TData> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeAfterEventArgs{TOwner,TData}"/> class.
        /// </summary>
        /// <param name="owner">The owner of the event, should be the sender.</param>
        /// <param name="before">The original data.</param>
        /// <param name="after">The new data.</param>
        public BeforeAfterEventArgs(TOwner owner, TData before, TData after)
        {
            // Only the owner is checked; before and after may be null, e.g. when a value is first
            // set or cleared.
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }

            // All three values are set once here and are read-only afterwards.
            Owner = owner;
            Old = before;
            New = after;
        }

        /// <summary>
        /// Gets the Owner / Sender of the event.
        /// </summary>
        public TOwner Owner { get; }

        /// <summary>
        /// Gets the original data.
        /// </summary>
        public TData Old { get; }

        /// <summary>
        /// Gets the new data.
        /// </summary>
        public TData New { get; }
    }
}
