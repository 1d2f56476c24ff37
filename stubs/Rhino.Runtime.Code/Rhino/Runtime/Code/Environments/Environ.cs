// Stand-in for the host scripting core (Rhino.Runtime.Code): Environ<TPackage, TConnection>, base of the package environments: an empty environment unless overridden.

namespace Rhino.Runtime.Code.Environments;

/// <summary>
/// Gives every query an empty answer: no id or location, not deployed, nothing contained, and no
/// packages, dependencies, libraries or files. Adding, removing and connecting throw
/// EnvironException. The explicit IEnviron members call these overridable ones and cast their
/// results to the interface types.
/// </summary>
public abstract class Environ<TPackage, TConnection> : IEnviron
  where TPackage : IPackage
{
  public virtual string Id => string.Empty;
  public virtual string Location => string.Empty;
  public virtual PackageSiteState SiteState => PackageSiteState.NotDeployed;

  public virtual event EnvironEventHandler<PackagesEventArgs> PackagesAdded;
  public virtual event EnvironEventHandler<PackagesEventArgs> PackagesRemoved;

  public virtual bool Contains(PackageSpec pkgSpec) => false;
  public virtual TPackage QueryPackage(PackageSpec pkgSpec) => default;
  public virtual IEnumerable<TPackage> QueryPackages() => Enumerable.Empty<TPackage>();
  public virtual IEnumerable<TPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs) => AddPackages(pkgSpecs, null);
  public virtual IEnumerable<TPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress)
    => throw new EnvironException($"Environment {Id} can not add packages");
  public virtual IEnumerable<TPackage> RemovePackages(IEnumerable<PackageSpec> pkgSpecs) => RemovePackages(pkgSpecs, null);
  public virtual IEnumerable<TPackage> RemovePackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress)
    => throw new EnvironException($"Environment {Id} can not remove packages");
  public virtual IEnumerable<PackageSpec> GetPackageDependencies(PackageSpec pkgSpec) => Enumerable.Empty<PackageSpec>();
  public virtual IEnumerable<string> GetPackageLibraries(PackageSpec pkgSpec, TargetFramework framework, TargetArchitecture architecture) => Enumerable.Empty<string>();
  public virtual IEnumerable<string> GetPackageFiles(PackageSpec pkgSpec) => Enumerable.Empty<string>();
  public virtual IEnumerable<string> GetPackageFiles(PackageSpec pkgSpec, string path) => Enumerable.Empty<string>();
  public virtual TConnection Connect(ConnectionContext context) => throw new EnvironException($"Environment {Id} can not connect");
  IEnvironConnection IEnviron.Connect(ConnectionContext context) => Connect(context) as IEnvironConnection;

  IPackage IEnviron.QueryPackage(PackageSpec pkgSpec) => QueryPackage(pkgSpec);
  IEnumerable<IPackage> IEnviron.QueryPackages() => QueryPackages().Cast<IPackage>();
  IEnumerable<IPackage> IEnviron.AddPackages(IEnumerable<PackageSpec> pkgSpecs) => AddPackages(pkgSpecs).Cast<IPackage>();
  IEnumerable<IPackage> IEnviron.AddPackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress) => AddPackages(pkgSpecs, progress).Cast<IPackage>();
  IEnumerable<IPackage> IEnviron.RemovePackages(IEnumerable<PackageSpec> pkgSpecs) => RemovePackages(pkgSpecs).Cast<IPackage>();
  IEnumerable<IPackage> IEnviron.RemovePackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress) => RemovePackages(pkgSpecs, progress).Cast<IPackage>();

  public override string ToString() => Id;
}
