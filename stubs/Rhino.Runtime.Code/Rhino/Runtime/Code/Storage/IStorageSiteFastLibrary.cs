// Stand-in for the host scripting core (Rhino.Runtime.Code): a storage site library that walks its own folders and codes.

namespace Rhino.Runtime.Code.Storage;

public interface IStorageSiteFastLibrary : IStorageSiteLibrary, IFastLibrary
{
}
