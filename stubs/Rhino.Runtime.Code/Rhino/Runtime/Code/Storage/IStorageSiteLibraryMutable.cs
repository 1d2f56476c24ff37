// Stand-in for the host scripting core (Rhino.Runtime.Code): a storage site library whose folders and codes can be changed.

namespace Rhino.Runtime.Code.Storage;

public interface IStorageSiteLibraryMutable : IStorageSiteLibrary
{
}
