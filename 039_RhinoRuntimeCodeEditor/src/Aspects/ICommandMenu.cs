using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// Represents a menu command.
    /// </summary>
    public interface ICommandMenu<TCommand> : IMenu
    {
        /// <summary>
        /// Gets the <see cref="ICommand"/> that executes when the
        /// menu item is selected.
        /// </summary>
        TCommand Command { get; }
    }
}
