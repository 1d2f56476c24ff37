// Stand-in for the host scripting core (Rhino.Runtime.Code): the platforms registered with the core, and the compile references they add.

using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Platform;

public sealed class PlatformRegistry : IEnumerable<IPlatform>
{
  readonly List<IPlatform> m_platforms = new List<IPlatform>();

  /// <summary>Raised after a platform is registered.</summary>
  public event Action<IPlatform> Registered;

  /// <summary>Storage filters the platforms add to open dialogs (none in the stand-in).</summary>
  public IEnumerable<IStorageFilter> StorageFilters => Array.Empty<IStorageFilter>();

  /// <summary>The references every registered platform gives for the framework.</summary>
#if NETCOREAPP
  public IEnumerable<CompileReference> GetReferences(TargetFramework framework) => this.SelectMany(p => p.GetReferences(framework)).ToArray();
#else
  public IEnumerable<CompileReference> GetReferences(TargetFramework framework) => Array.Empty<CompileReference>();
#endif

  /// <summary>The number of registered platforms.</summary>
  public int Count { get { lock (m_platforms) return m_platforms.Count; } }

  /// <summary>Registers a platform (once) and raises <see cref="Registered"/>.</summary>
  public void Register(IPlatform platform)
  {
    lock (m_platforms)
    {
      if (m_platforms.Contains(platform))
        return;
      m_platforms.Add(platform);
    }
    Registered?.Invoke(platform);
  }

  public IEnumerator<IPlatform> GetEnumerator()
  {
    IPlatform[] platforms;
    lock (m_platforms)
      platforms = m_platforms.ToArray();
    return ((IEnumerable<IPlatform>)platforms).GetEnumerator();
  }

  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
