// Stand-in for the host scripting core (Rhino.Runtime.Code): a library the platform itself provides (e.g. an assembly of the host).

namespace Rhino.Runtime.Code.Platform;

public abstract class PlatformPackage : Environments.Package
{
  /// <summary>The pattern of files a platform searches for its libraries.</summary>
  public const string LIBRARY_SEARCH_FILTER = "*.*";

  protected PlatformPackage(string id, Environments.PackageVersion version, string location, string description)
    : base(id, version?.ToString())
  {
    Location = location;
    Description = description ?? string.Empty;
  }

  /// <summary>The library file.</summary>
  public string Location { get; }
  public string Description { get; }

  /// <summary>The files to reference for a framework and architecture: the library itself.</summary>
  public virtual IEnumerable<string> GetLibraries(TargetFramework framework, TargetArchitecture architecture)
  {
    if (File.Exists(Location))
      yield return Location;
  }
}
