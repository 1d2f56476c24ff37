// Stand-in for the host scripting core (Rhino.Runtime.Code): the spec of a project server (which servers a query fits).

namespace Rhino.Runtime.Code.Projects;

public class ProjectServerSpec
{
}
