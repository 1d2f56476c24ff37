// Stand-in for the host scripting core (Rhino.Runtime.Code): base of the language runtimes; also a package site (empty unless overridden).
using System.Globalization;
using System.Reflection;
using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Languages;

public abstract class Runtime : IRuntime
{
  public virtual CultureInfo CurrentCulture { get; set; } = CultureInfo.InvariantCulture;

  public virtual IEnumerable<CompileReference> GetReferences(TargetFramework framework) => Array.Empty<CompileReference>();
  public virtual IEnumerable<Assembly> GetGeneratedAssemblies() => Array.Empty<Assembly>();

  /// <summary>Deploys a runtime package and answers its folder.</summary>
  public virtual string AddPackage(RuntimePackage package) => throw new NotSupportedException($"{GetType().Name} can not add runtime packages");

  public virtual void Reload() { }
  public virtual void Reset() { }

  public virtual PackageSiteState SiteState => PackageSiteState.NotDeployed;
  public virtual bool Contains(PackageSpec pkgSpec) => false;
  public virtual IPackage QueryPackage(PackageSpec pkgSpec) => null;
  public virtual IEnumerable<IPackage> QueryPackages() => Array.Empty<IPackage>();
  public virtual IEnumerable<IPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs) => AddPackages(pkgSpecs, null);
  public virtual IEnumerable<IPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress)
    => throw new EnvironException($"{GetType().Name} can not add packages");
  public virtual IEnumerable<IPackage> RemovePackages(IEnumerable<PackageSpec> pkgSpecs) => RemovePackages(pkgSpecs, null);
  public virtual IEnumerable<IPackage> RemovePackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress)
    => throw new EnvironException($"{GetType().Name} can not remove packages");
  public virtual IEnumerable<PackageSpec> GetPackageDependencies(PackageSpec pkgSpec) => Array.Empty<PackageSpec>();
  public virtual IEnumerable<string> GetPackageLibraries(PackageSpec pkgSpec, TargetFramework framework, TargetArchitecture architecture) => Array.Empty<string>();
  public virtual IEnumerable<string> GetPackageFiles(PackageSpec pkgSpec) => Array.Empty<string>();
  public virtual IEnumerable<string> GetPackageFiles(PackageSpec pkgSpec, string path) => Array.Empty<string>();
}
