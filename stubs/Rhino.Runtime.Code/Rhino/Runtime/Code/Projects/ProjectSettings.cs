// Stand-in for the host scripting core (Rhino.Runtime.Code): the build settings of a project.

namespace Rhino.Runtime.Code.Projects;

public class ProjectSettings
{
}
