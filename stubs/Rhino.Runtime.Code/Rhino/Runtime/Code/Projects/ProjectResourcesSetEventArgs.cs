// Stand-in for the host scripting core (Rhino.Runtime.Code): the resources a project was given.

namespace Rhino.Runtime.Code.Projects;

public class ProjectResourcesSetEventArgs : EventArgs
{
}
