using Rhino.Runtime.Code.Editing;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents a library entry in a expandable list.
/// </summary>
public interface IHelpEntry : IHelpItem
{
    /// <summary>
    /// Gets the <see cref="EditorLibraryEntry"/> instance.
    /// </summary>
    EditorLibraryEntry Entry { get; }
}
