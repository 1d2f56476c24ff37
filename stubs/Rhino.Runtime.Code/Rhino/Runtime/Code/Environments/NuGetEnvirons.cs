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

  /// <summary>Installs a package; the stand-in has no package source, so this throws.</summary>
  public IPackage AddPackage(PackageSpec pkgSpec) => Shared.AddPackages(new[] { pkgSpec }).FirstOrDefault();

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
