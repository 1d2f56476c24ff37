// Stand-in for the host scripting core (Rhino.Runtime.Code): a package specification: id and version (id==version).

namespace Rhino.Runtime.Code.Environments;

public class PackageSpec
{
  public PackageSpec(string spec)
  {
    var parts = (spec ?? string.Empty).Split(new[] { "==" }, StringSplitOptions.None);
    Id = parts[0].Trim();
    Version = new PackageVersionSpec(parts.Length > 1 ? parts[1] : null);
  }

  public PackageSpec(string id, string version) : this(id, new PackageVersionSpec(version)) { }

  public PackageSpec(string id, PackageVersionSpec version)
  {
    Id = id;
    Version = version ?? PackageVersionSpec.Any;
  }

  public string Id { get; }
  public PackageVersionSpec Version { get; }

  public bool Matches(IPackage package)
    => package is not null && string.Equals(Id, package.Id, StringComparison.OrdinalIgnoreCase) && Version.Matches(package.Version);

  public virtual bool TryGetPath(out string path)
  {
    path = null;
    return false;
  }

  public virtual bool TryResolvePath(IPathResolver resolver, out PackageSpec resolvedSpec)
  {
    resolvedSpec = null;
    return false;
  }

  public override string ToString() => Version.Value == "*" ? Id : $"{Id}=={Version}";
}
