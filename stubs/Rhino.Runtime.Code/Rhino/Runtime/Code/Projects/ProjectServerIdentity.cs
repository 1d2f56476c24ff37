// Stand-in for the host scripting core (Rhino.Runtime.Code): the identity of a project server.

namespace Rhino.Runtime.Code.Projects;

public class ProjectServerIdentity
{
}
