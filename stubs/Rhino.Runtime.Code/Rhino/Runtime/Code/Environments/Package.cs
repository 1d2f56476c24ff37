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

  public override bool Equals(object obj) => obj is IPackage p && p.Id == Id && p.Version == Version;
  public override int GetHashCode() => (Id ?? string.Empty).GetHashCode() ^ (Version ?? string.Empty).GetHashCode();
  public override string ToString() => $"{Id}=={Version}";
}
