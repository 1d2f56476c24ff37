using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// Represents a view model item in a python debugger tree view.
    /// </summary>
    public interface IDebugItem : IExpandable
    {
        /// <summary>
        /// Gets the title of the item.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets the uri of the file in which to highlight.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// The parent item in the tree, so a child can walk back up to its root.
        /// </summary>
        IDebugItem Parent { get; }

        /// <summary>
        /// The child items shown when this item is expanded.
        /// </summary>
        System.Collections.Generic.IEnumerable<IDebugItem> Children { get; }
    }
}
