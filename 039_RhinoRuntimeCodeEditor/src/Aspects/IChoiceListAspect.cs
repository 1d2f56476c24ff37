namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// Represents an aspect that supports as closer selection from a list of choices.
    /// </summary>
    /// <typeparam name="T">The type of choice.</typeparam>
    public interface IChoiceListAspect<T> : IListAspect<T>, IBinderBindings
    {

        /// <summary>
        /// Gets whether a <see cref="Current"/> choice is selected.
        /// </summary>
        bool HasCurrent { get; }

        /// <summary>
        /// Gets or sets the index of the <see cref="Current"/> chioce. A value of <see cref="Constants.InvalidIndex"/>
        /// indicates invalid index.
        /// </summary>
        int CurrentIndex { get; set; }

        /// <summary>
        /// Gets the <see cref="Current"/> choice. Blows up if <see cref="HasCurrent"/> is <c>false</c>.
        /// </summary>
        T Current { get; }

        /// <summary>
        /// Attempts to retrieve the <see cref="Current"/> code.
        /// </summary>
        /// <param name="item">The <see cref="Current"/> item, if any.</param>
        /// <returns><c>true</c> if <see cref="Current"/> is available; otherwise, <c>false</c>.</returns>
        bool TryGetCurrent(out T item);
    }
}
