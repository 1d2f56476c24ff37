// Stand-in for the host scripting core (Rhino.Runtime.Code): a place codes are stored (files, a server...).

namespace Rhino.Runtime.Code.Storage;

public interface IStorageSite
{
  IStorageSiteLibrary Query(Uri uri, LanguageSpec spec);
}
