// Stand-in for the host scripting core (Rhino.Runtime.Code): the resources a project was given, with the ones it had before.

namespace Rhino.Runtime.Code.Projects;

public class ProjectResourcesSetEventArgs : EventArgs
{
  public ProjectResourcesSetEventArgs(ProjectResources previous) { Previous = previous; }

  public ProjectResources Previous { get; }
}
