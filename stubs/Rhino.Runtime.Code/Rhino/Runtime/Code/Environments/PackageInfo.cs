// Stand-in for the host scripting core (Rhino.Runtime.Code): information about an available package (id, version, name, description).

namespace Rhino.Runtime.Code.Environments;

public abstract class PackageInfo : IPackageInfo
{
  protected PackageInfo(string id, PackageVersion version, string name, string description)
  {
    Id = id;
    Version = version;
    Name = name;
    Description = description ?? string.Empty;
  }

  public string Id { get; }
  public PackageVersion Version { get; }
  public string Name { get; }
  public string Description { get; }
  public PackageAvailability Availability { get; protected set; }

  public override string ToString() => $"{Id}=={Version}";
}
