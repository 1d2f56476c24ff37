// Stand-in for the host scripting core (Rhino.Runtime.Code): a package environment.

namespace Rhino.Runtime.Code.Environments;

public interface IEnviron
{
  string Id { get; }
  string Location { get; }
  PackageSiteState SiteState { get; }

  event EnvironEventHandler<PackagesEventArgs> PackagesAdded;
  event EnvironEventHandler<PackagesEventArgs> PackagesRemoved;

  bool Contains(PackageSpec pkgSpec);
  IPackage QueryPackage(PackageSpec pkgSpec);
  IEnumerable<IPackage> QueryPackages();
  IEnumerable<IPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs);
  IEnumerable<IPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress);
  IEnumerable<IPackage> RemovePackages(IEnumerable<PackageSpec> pkgSpecs);
  IEnumerable<IPackage> RemovePackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress);
  IEnumerable<PackageSpec> GetPackageDependencies(PackageSpec pkgSpec);
  IEnumerable<string> GetPackageLibraries(PackageSpec pkgSpec, TargetFramework framework, TargetArchitecture architecture);
  IEnumerable<string> GetPackageFiles(PackageSpec pkgSpec);
  IEnumerable<string> GetPackageFiles(PackageSpec pkgSpec, string path);
  IEnvironConnection Connect(ConnectionContext context);
}
