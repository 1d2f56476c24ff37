// Stand-in for the host scripting core (Rhino.Runtime.Code): a server projects are published to.

namespace Rhino.Runtime.Code.Projects;

public abstract class ProjectPackageServer
{
}
