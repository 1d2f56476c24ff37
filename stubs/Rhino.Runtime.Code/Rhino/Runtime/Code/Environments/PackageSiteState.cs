// Stand-in for the host scripting core (Rhino.Runtime.Code): deployment state of a package site.

namespace Rhino.Runtime.Code.Environments;

public enum PackageSiteState
{
  NotDeployed,
  Ready,
}
