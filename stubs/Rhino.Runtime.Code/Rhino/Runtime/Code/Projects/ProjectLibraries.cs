// Stand-in for the host scripting core (Rhino.Runtime.Code): the libraries of a project.

namespace Rhino.Runtime.Code.Projects;

public class ProjectLibraries
{
}
