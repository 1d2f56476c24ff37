// Stand-in for the host scripting core (Rhino.Runtime.Code): EnvironConnection<TEnviron>, a connection to a package source for an environment; finds nothing unless overridden.

namespace Rhino.Runtime.Code.Environments;

/// <summary>
/// Every query returns an empty sequence and disposal does nothing unless a subclass overrides
/// them; the environ and settings are only stored.
/// </summary>
public abstract class EnvironConnection<TEnviron> : IEnvironConnection
{
  protected readonly TEnviron m_environ;

  protected EnvironConnection(TEnviron environ, ConnectionContext context)
  {
    m_environ = environ;
    Context = context;
  }

  public TEnviron Environ => m_environ;
  public ConnectionContext Context { get; }

  public virtual bool RequiresWeb => false;

  public virtual IEnumerable<IPackageInfo> QueryLocal(CancellationToken token) => Enumerable.Empty<IPackageInfo>();
  public virtual IEnumerable<IPackageInfo> QueryLocal(IEnumerable<PackageSpec> specs, CancellationToken token) => Enumerable.Empty<IPackageInfo>();
  public virtual IEnumerable<IPackageInfo> Query(IEnumerable<PackageSpec> specs, EnvironQueryOptions options, CancellationToken token) => Enumerable.Empty<IPackageInfo>();

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) { }
}
