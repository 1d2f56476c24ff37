using System.Threading.Tasks;

using Rhino.Runtime.Code.Editing;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents a relative path file path or directory name in a expandable list.
/// </summary>
public interface IHelpLibraryPath : IHelpItem
{
    /// <summary>
    /// Gets the <see cref="EditorLibraryPath"/> instance.
    /// </summary>
    EditorLibraryPath Path { get; }

    /// <summary>
    /// Gets whether the <see cref="Path"/> matches the current search arguments.
    /// </summary>
    bool PassedFilter { get; }

    /// <summary>
    /// Toggles expansion of this item in <see cref="IHelpAspect"/>.
    /// Unloads all cards or loads help from the library directory.
    /// </summary>
    Task TryToggleExpand();

    /// <summary>
    /// Unloads all cards or loads help from the library directory.
    /// </summary>
    Task TryExpand();

    /// <summary>
    /// Clears all cards and ready to be refreshed.
    /// </summary>
    Task TryReduce();
}
