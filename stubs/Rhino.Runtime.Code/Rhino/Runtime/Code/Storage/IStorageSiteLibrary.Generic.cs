// Stand-in for the host scripting core (Rhino.Runtime.Code): a library a storage site holds, whose folders, codes and listings have their own types.

namespace Rhino.Runtime.Code.Storage;

public interface IStorageSiteLibrary<TShelf, TPath, TCode> : IStorageSiteLibrary, ILibrary<TShelf, TPath, TCode> where TShelf : ILibraryShelf<TPath, TCode> where TPath : ILibraryPath where TCode : ICode
{
}
