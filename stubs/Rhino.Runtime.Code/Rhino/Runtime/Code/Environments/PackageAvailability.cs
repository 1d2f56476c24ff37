// Stand-in for the host scripting core (Rhino.Runtime.Code): whether a package found by a query is installed, and up to date.

namespace Rhino.Runtime.Code.Environments;

public enum PackageAvailability
{
  NotInstalled,
  Installed,
  HasUpdates,
}
