using System;

using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents an expanding list of library help information.
/// </summary>
public interface IHelpItem : IExpandable
{
    /// <summary>
    /// Gets the library symbol name.
    /// </summary>
    string Title { get; }

    /// <summary>
    /// Gets the uri of the file in which to highlight.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Gets the URI to hightlight. Can be <c>null</c>. associated with the help item.
    /// </summary>
    Uri Uri { get; }

    /// <summary>
    /// The parent item in the help tree.
    /// </summary>
    IHelpItem Parent { get; }

    /// <summary>
    /// The child items listed when this item is expanded.
    /// </summary>
    System.Collections.Generic.IEnumerable<IHelpItem> Children { get; }
}
