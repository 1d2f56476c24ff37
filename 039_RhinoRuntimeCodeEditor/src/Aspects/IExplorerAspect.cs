using System.Threading.Tasks;

using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents an aspect that exposes library definitions containing code.
/// </summary>
public interface IExplorerAspect : ISiteAspect, ILibraryAspect, IAspectWithPrefs
{
    /// <summary>
    /// Asynchronously opens an edit window with the selected item in the specified <see cref="IStorageSiteLibrary">library</see>.
    /// <para>
    /// The opened explorer has two radio controls: one lets you edit the files with immediate effect, the other
    /// opens a read-only "staging directory" that is initialized from the original directory. Edits to this
    /// direcotory can be complete programmatically and are ideal for updating examples that should not be
    /// overwritten while the window is open. When shutting down the window, the new version can be safely copied
    /// to the orginal location.
    ///</para>
    /// </summary>
    /// <returns><c>true</c> if a new edit window is opened; <c>false</c> otherwise.</returns>
    Task<bool> Open(IStorageSiteLibrary library);
}
