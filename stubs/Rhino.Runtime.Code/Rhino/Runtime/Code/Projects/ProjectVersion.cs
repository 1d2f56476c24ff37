// Stand-in for the host scripting core (Rhino.Runtime.Code): the version of a project (major.minor.patch-prerelease).

namespace Rhino.Runtime.Code.Projects;

public class ProjectVersion
{
}
