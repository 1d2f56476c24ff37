// Stand-in for the host scripting core (Rhino.Runtime.Code): information about an available package.

namespace Rhino.Runtime.Code.Environments;

public interface IPackageInfo
{
  string Id { get; }
  string Description { get; }
  PackageAvailability Availability { get; }
}
