// Stand-in for the host scripting core (Rhino.Runtime.Code): the storage sites registered with the core: the local file system (more can be registered).
using Rhino.Runtime.Code.Storage.Local;

namespace Rhino.Runtime.Code.Storage;

public sealed class StorageSiteRegistry : IEnumerable<IStorageSite>
{
  readonly object m_lock = new object();
  readonly List<IStorageSite> m_sites = new List<IStorageSite> { LocalStorageSite.Instance };

  public void Register(IStorageSite site) { lock (m_lock) if (!m_sites.Contains(site)) m_sites.Add(site); }

  /// <summary>Registers a site unless one of the same identity is registered; true when it was.</summary>
  public bool TryRegister(IStorageSite site)
  {
    lock (m_lock)
    {
      if (m_sites.Any(s => s.Id.Equals(site.Id)))
        return false;
      m_sites.Add(site);
      return true;
    }
  }

  IStorageSite[] Registered() { lock (m_lock) return m_sites.ToArray(); }

  /// <summary>The sites that hold <paramref name="uri"/>.</summary>
  public IEnumerable<IStorageSite> OfUri(Uri uri) => Registered().Where(s => s.Exists(uri) || (s is LocalStorageSite && LocalStorageSite.Holds(uri))).ToArray();

  public IStorageSite OfIdentity(StorageSiteIdentity id) => Registered().FirstOrDefault(s => s.Id.Equals(id));

  /// <summary>The site of the platform's local storages: a registered file site that shows its prompts over a
  /// <typeparamref name="TParent"/> (the platform's), else the local file system.</summary>
  public IStorageSite LocalSite<TParent>()
    => Registered().OfType<FileStorageSite>().FirstOrDefault(s => !s.IsReadOnly && s.CanOpen<TParent>()) ?? (IStorageSite)LocalStorageSite.Instance;

  /// <summary>The sites that can show their prompts over a <typeparamref name="TParent"/>.</summary>
  public StorageSiteQuery WhereCanOpen<TParent>() => new StorageSiteQuery(Registered());

  public bool Exists(Uri uri) => Registered().Any(s => s.Exists(uri));
  public bool Exists(ICode code) => code?.Uri is { } uri && Exists(uri);
  public bool TryExists(Uri uri) => uri is not null && Exists(uri);

  /// <summary>The storage at <paramref name="uri"/>.</summary>
  public IStorage CreateStorage(Uri uri) => uri.GetStorage();

  public bool TryQuerySites(Uri uri, out IStorageSite site)
  {
    site = OfUri(uri).FirstOrDefault();
    return site is not null;
  }

  /// <summary>Finds a site holding a library at <paramref name="uri"/>.</summary>
  public bool TryQuerySites(Uri uri, LanguageSpec spec, out ILibrary library)
  {
    library = TryQuerySites(uri, out var site) ? site.Query(uri, spec) : null;
    return library is not null;
  }

  public IEnumerator<IStorageSite> GetEnumerator() => ((IEnumerable<IStorageSite>)Registered()).GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
