// Stand-in for the host scripting core (Rhino.Runtime.Code): the resources of a project.

namespace Rhino.Runtime.Code.Projects;

public class ProjectResources
{
}
