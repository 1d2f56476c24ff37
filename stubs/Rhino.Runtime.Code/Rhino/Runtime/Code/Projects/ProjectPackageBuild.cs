// Stand-in for the host scripting core (Rhino.Runtime.Code): one package build of a project (its host and target).

namespace Rhino.Runtime.Code.Projects;

public class ProjectPackageBuild
{
}
