using System.Threading.Tasks;

using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents a tabbed pane that contains helpful examples.
/// </summary>
public interface IExamplesAspect : ISiteAspect, ILibraryAspect, IAspectWithPrefs
{
    /// <summary>
    /// Asynchronously opens an edit window with the selected item in the specified <see cref="IStorageSiteLibrary">library</see>.
    ///<para>
    /// This is the preferred opener to use in shipping builds of users scripts. Not only does it lock all
    /// examples files, it also locks the underlying directory for file rename or delete events. In essence,
    /// all examples are badged as "LKG" implicitly.
    ///</para>
    /// </summary>
    /// <returns><c>true</c> if a new edit window is opened; <c>false</c> otherwise.</returns>
    Task<bool> Open(IStorageSiteLibrary library);
}
