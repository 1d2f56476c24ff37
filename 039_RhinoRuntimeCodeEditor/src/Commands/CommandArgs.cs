namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// A simple container for an argument that can be passed into commands and event handlers.
    /// </summary>
    public class CommandArgs<T>
    {
        /// <summary>
        /// Gets the argument.
        /// </summary>
        public T Argument { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandArgs{T}"/> class.
        /// </summary>
        /// <param name="arg">The argument.</param>
        public CommandArgs(T arg)
        {
            // The argument is kept without checks, so it may be null.
            Argument = arg;
        }
    }

    /// <summary>
    /// A simple container for a parent object and
    /// an argument that can be passed into commands
    /// and event handlers.
    /// </summary>
    public class CommandArgs<TParent, T> : CommandArgs<T>
    {
        /// <summary>
        /// Parent object.
        /// </summary>
        public TParent Parent { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandArgs{TParent, T}"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="arg">The argument.</param>
        public CommandArgs(TParent parent, T arg)
            : base(arg)
        {
            // The parent is kept without checks, so it may be null.
            Parent = parent;
        }
    }
}
