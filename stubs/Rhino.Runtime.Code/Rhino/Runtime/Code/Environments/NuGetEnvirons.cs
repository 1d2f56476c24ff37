// Stand-in for the host scripting core (Rhino.Runtime.Code): NuGet package environments: the user's packages folder, and the .NET reference assemblies found there.

namespace Rhino.Runtime.Code.Environments;

public sealed class NuGetEnvirons : IEnvirons
{
  public static NuGetEnvirons User { get; } = new NuGetEnvirons(
    Environment.GetEnvironmentVariable("NUGET_PACKAGES") is { Length: > 0 } packages
      ? packages
      : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages"));

  NuGetEnvirons(string location) { Shared = new NuGetEnviron(location); }

  public EnvironsIdentity Id { get; } = new EnvironsIdentity("NuGet", "rhinocode.builtin.nuget");
  public NuGetEnviron Shared { get; }
  IEnviron IEnvirons.Shared => Shared;
  public IEnumerable<string> SearchPaths => Array.Empty<string>();

  public IEnumerable<IEnviron> QueryEnvirons() => new IEnviron[] { Shared };
  public IEnumerable<PackageSpecDirective> GetDirectives(string directiveText) => Array.Empty<PackageSpecDirective>();
  public IEnumerable<PackageSpecDirective> GetDirectives(IEnumerable<IPackageInfo> pkgInfos) => Array.Empty<PackageSpecDirective>();

  public bool Contains(PackageSpec pkgSpec) => Shared.Contains(pkgSpec);

  /// <summary>The package, when it is in the packages folder; the stand-in has no package source, so any other throws.</summary>
  public NuGetPackage AddPackage(PackageSpec pkgSpec) => Shared.AddPackages(new[] { pkgSpec }).FirstOrDefault();

  /// <summary>The package, when it is in the packages folder, else null.</summary>
  public NuGetPackage QueryPackage(PackageSpec pkgSpec) => Shared.QueryPackage(pkgSpec);

  /// <summary>The versions of the packages in the packages folder that fit <paramref name="pkgSpec"/>, latest first.</summary>
  public static IEnumerable<NuGet.Versioning.NuGetVersion> GetPackageVersions(PackageSpec pkgSpec)
    => User.Shared.QueryPackages().Where(pkgSpec.Matches)
      .Select(p => NuGet.Versioning.NuGetVersion.TryParse(p.Version, out var v) ? v : new NuGet.Versioning.NuGetVersion(0, 0, 0))
      .OrderByDescending(v => v).ToArray();

  /// <summary>The reference assemblies of .NET Framework <paramref name="major"/>.<paramref name="minor"/> in the packages folder, with their facades when <paramref name="facades"/>.</summary>
  public static IEnumerable<string> GetNETFrameworkReferenceAssemblies(int major, int minor, bool facades)
  {
    var assemblies = GetNETReferenceAssemblies(new TargetFramework(TargetFrameworkKind.NETFramework, major, minor));
    if (!facades || !assemblies.Any()) return assemblies;
    var facadesDir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(assemblies.First()), "Facades");
    return System.IO.Directory.Exists(facadesDir) ? assemblies.Concat(System.IO.Directory.GetFiles(facadesDir, "*.dll")) : assemblies;
  }

  public static PackageSpec GetNETCoreAssembliesSpec(int major, int minor, int patch) => new PackageSpec("microsoft.netcore.app.ref", $"{major}.{minor}.{patch}");
  public static PackageSpec GetWindowsDesktopAssembliesSpec(int major, int minor, int patch) => new PackageSpec("microsoft.windowsdesktop.app.ref", $"{major}.{minor}.{patch}");
  public static PackageSpec GetNETFrameworkAssembliesSpec(int major, int minor) => new PackageSpec($"microsoft.netframework.referenceassemblies.net{major}{minor}", "*");

  /// <summary>The reference assemblies of <paramref name="framework"/> found in the packages folder.</summary>
  public static IEnumerable<string> GetNETReferenceAssemblies(TargetFramework framework)
  {
    var spec = framework.Kind == TargetFrameworkKind.NETFramework
      ? GetNETFrameworkAssembliesSpec(framework.Major, framework.Minor)
      : GetNETCoreAssembliesSpec(framework.Major, framework.Minor, framework.Patch);
    var dir = User.Shared.GetPackageDirectory(spec);
    if (dir is null) return Array.Empty<string>();
    var refDir = framework.Kind == TargetFrameworkKind.NETFramework
      ? System.IO.Path.Combine(dir, "build", ".NETFramework", $"v{framework.Major}.{framework.Minor}")
      : System.IO.Path.Combine(dir, "ref", framework.GetMoniker());
    return System.IO.Directory.Exists(refDir) ? System.IO.Directory.GetFiles(refDir, "*.dll") : Array.Empty<string>();
  }

  public static bool HasNETReferenceAssemblies(TargetFramework framework) => GetNETReferenceAssemblies(framework).Any();
}
