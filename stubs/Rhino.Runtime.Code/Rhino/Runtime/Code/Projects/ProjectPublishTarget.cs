// Stand-in for the host scripting core (Rhino.Runtime.Code): a place a project is published to.

namespace Rhino.Runtime.Code.Projects;

public class ProjectPublishTarget
{
}
