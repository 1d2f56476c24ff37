// Stand-in for the host scripting core (Rhino.Runtime.Code): a package in the NuGet packages folder.

namespace Rhino.Runtime.Code.Environments;

public sealed class NuGetPackage : Package
{
  readonly string m_location;

  public NuGetPackage(string id, string version) : base(id, version) { }

  /// <summary>A package installed in the folder <paramref name="location"/>.</summary>
  public NuGetPackage(string id, string version, string location) : base(id, version) { m_location = location; }

  public NuGet.Versioning.NuGetVersion NuGetVersion => NuGet.Versioning.NuGetVersion.Parse(Version);

  /// <summary>The assemblies of the package's lib folder for the latest framework of the kind of <paramref name="framework"/> not newer than it.</summary>
  public IEnumerable<string> GetLibraries(TargetFramework framework)
  {
    var lib = m_location is null ? null : System.IO.Path.Combine(m_location, "lib");
    if (lib is null || !System.IO.Directory.Exists(lib)) return Array.Empty<string>();
    var prefix = framework.Kind == TargetFrameworkKind.NETFramework ? "net" : "netcoreapp";
    var wanted = framework.Major * 100 + framework.Minor * 10;
    var best = System.IO.Directory.GetDirectories(lib)
      .Select(d => (Dir: d, Version: FolderVersion(System.IO.Path.GetFileName(d), prefix, framework.Kind)))
      .Where(f => f.Version > 0 && f.Version <= wanted)
      .OrderByDescending(f => f.Version)
      .Select(f => f.Dir)
      .FirstOrDefault();
    return best is null ? Array.Empty<string>() : System.IO.Directory.GetFiles(best, "*.dll");
  }

  // "net462" is 462 for .NET Framework; "net8.0" (or "netcoreapp3.1") is 800 (310) for .NET; other folders are 0.
  static int FolderVersion(string name, string prefix, TargetFrameworkKind kind)
  {
    if (kind == TargetFrameworkKind.NETFramework)
      return name.Length > 3 && name.StartsWith("net") && name.Substring(3).All(char.IsDigit) ? int.Parse(name.Substring(3).PadRight(3, '0')) : 0;
    var text = name.StartsWith(prefix) ? name.Substring(prefix.Length) : name.StartsWith("net") ? name.Substring(3) : string.Empty;
    return text.Contains('.') && System.Version.TryParse(text, out var v) ? v.Major * 100 + v.Minor * 10 : 0;
  }
}
