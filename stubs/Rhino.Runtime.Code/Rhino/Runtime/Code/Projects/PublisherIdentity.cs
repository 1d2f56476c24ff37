// Stand-in for the host scripting core (Rhino.Runtime.Code): the author of a project.

namespace Rhino.Runtime.Code.Projects;

public class PublisherIdentity
{
}
