// Stand-in for the host scripting core (Rhino.Runtime.Code): information about a deployed runtime package.
using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Languages;

public sealed class RuntimePackageInfo
{
  public RuntimePackageInfo() { }

  public RuntimePackageInfo(RuntimePackage package)
  {
    Id = package.Id;
    Version = package.Version;
  }

  public string Id { get; set; }
  public int Version { get; set; }

  public override bool Equals(object obj)
    => obj is RuntimePackageInfo i ? i.Id == Id && i.Version == Version
     : obj is RuntimePackage p && p.Id == Id && p.Version == Version;

  public override int GetHashCode() => (Id ?? string.Empty).GetHashCode() ^ Version;
}
