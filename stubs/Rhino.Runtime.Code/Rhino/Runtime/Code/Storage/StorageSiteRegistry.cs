// Stand-in for the host scripting core (Rhino.Runtime.Code): the storage sites registered with the core (none in the stand-in).

namespace Rhino.Runtime.Code.Storage;

public sealed class StorageSiteRegistry
{
  /// <summary>The sites that hold <paramref name="uri"/>; none are registered here.</summary>
  public IEnumerable<IStorageSite> OfUri(Uri uri) => Array.Empty<IStorageSite>();

  /// <summary>Finds a site holding a library at <paramref name="uri"/>; no site is registered here, so this answers false.</summary>
  public bool TryQuerySites(Uri uri, LanguageSpec spec, out ILibrary library)
  {
    library = null;
    return false;
  }
}
