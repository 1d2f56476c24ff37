// Stand-in for the host scripting core (Rhino.Runtime.Code): the storage sites a registry query found.

namespace Rhino.Runtime.Code.Storage;

public sealed class StorageSiteQuery : IEnumerable<IStorageSite>
{
  readonly IStorageSite[] m_sites;

  public StorageSiteQuery(IEnumerable<IStorageSite> sites) { m_sites = sites.ToArray(); }

  public IEnumerable<IStorageSite> OfUri(Uri uri) => m_sites.Where(s => s.Exists(uri)).ToArray();

  public IEnumerator<IStorageSite> GetEnumerator() => ((IEnumerable<IStorageSite>)m_sites).GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
