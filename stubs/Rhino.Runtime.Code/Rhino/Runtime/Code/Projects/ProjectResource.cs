// Stand-in for the host scripting core (Rhino.Runtime.Code): a resource file of a project.

namespace Rhino.Runtime.Code.Projects;

public class ProjectResource
{
}
