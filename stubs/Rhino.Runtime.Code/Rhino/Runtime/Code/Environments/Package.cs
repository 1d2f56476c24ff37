// Stand-in for the host scripting core (Rhino.Runtime.Code): an installed package (id and version).

namespace Rhino.Runtime.Code.Environments;

public abstract class Package : IPackage
{
  protected Package(string id, string version)
  {
    Id = id;
    Version = version;
  }

  public string Id { get; }
  public string Version { get; }

  /// <summary>The libraries of the package to reference for a framework and architecture (none unless the package lists them).</summary>
  public virtual IEnumerable<string> GetLibraries(TargetFramework framework, TargetArchitecture architecture) => Array.Empty<string>();

  /// <summary>The files of the package (under <paramref name="path"/>).</summary>
  public virtual IEnumerable<string> GetFiles() => Array.Empty<string>();
  public virtual IEnumerable<string> GetFiles(string path) => Array.Empty<string>();

  public override bool Equals(object obj) => obj is IPackage p && p.Id == Id && p.Version == Version;
  public override int GetHashCode() => (Id ?? string.Empty).GetHashCode() ^ (Version ?? string.Empty).GetHashCode();
  public override string ToString() => $"{Id}=={Version}";
}
