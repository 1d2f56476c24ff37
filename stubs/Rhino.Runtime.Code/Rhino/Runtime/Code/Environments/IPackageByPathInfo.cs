// Stand-in for the host scripting core (Rhino.Runtime.Code): information about a package file on disk.

namespace Rhino.Runtime.Code.Environments;

public interface IPackageByPathInfo : IPackageInfo
{
  string Location { get; }
}
