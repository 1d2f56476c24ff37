// Stand-in for the host scripting core (Rhino.Runtime.Code): how a project code is exposed to users.

namespace Rhino.Runtime.Code.Projects;

public enum ProjectCodeExposure
{
  Default,
  Legacy,
}
