// Stand-in for the host scripting core (Rhino.Runtime.Code): the NuGet packages folder of the user; finds installed packages, installs none (no package source in the stand-in).

namespace Rhino.Runtime.Code.Environments;

public sealed class NuGetEnviron : Environ<NuGetPackage, EnvironConnection<NuGetEnviron>>
{
  public NuGetEnviron(string location) { Location = location; }

  public override string Id => "nuget";
  public override string Location { get; }
  public override PackageSiteState SiteState => System.IO.Directory.Exists(Location) ? PackageSiteState.Ready : PackageSiteState.NotDeployed;

  public override IEnumerable<NuGetPackage> QueryPackages()
  {
    if (!System.IO.Directory.Exists(Location)) yield break;
    foreach (var idDir in System.IO.Directory.GetDirectories(Location))
      foreach (var versionDir in System.IO.Directory.GetDirectories(idDir))
        yield return new NuGetPackage(System.IO.Path.GetFileName(idDir), System.IO.Path.GetFileName(versionDir), versionDir);
  }

  public override NuGetPackage QueryPackage(PackageSpec pkgSpec) => QueryPackages().FirstOrDefault(pkgSpec.Matches);

  /// <summary>The packages that are in the folder; there is no package source, so a package that is not throws.</summary>
  public override IEnumerable<NuGetPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress)
    => pkgSpecs.Select(s => QueryPackage(s) is { } p ? p : throw new EnvironException($"Package {s} is not in {Location} and there is no package source")).ToArray();
  public override bool Contains(PackageSpec pkgSpec) => QueryPackage(pkgSpec) is not null;

  /// <summary>The folder of an installed package.</summary>
  public string GetPackageDirectory(PackageSpec pkgSpec)
    => QueryPackage(pkgSpec) is { } p ? System.IO.Path.Combine(Location, p.Id, p.Version) : null;
}
