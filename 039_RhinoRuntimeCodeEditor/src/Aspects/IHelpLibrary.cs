using Rhino.Runtime.Code.Editing;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents a library definition name in a expandable list.
/// </summary>
public interface IHelpLibrary : IHelpLibraryPath
{
    /// <summary>
    /// Gets the <see cref="EditorLibrary"/> instance.
    /// </summary>
    EditorLibrary Library { get; }
}
