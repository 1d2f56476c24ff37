// Stand-in for the host scripting core (Rhino.Runtime.Code): the resources added to or removed from a project.

namespace Rhino.Runtime.Code.Projects;

public class ProjectResourcesChangedEventArgs : EventArgs
{
  public ProjectResourcesChangedEventArgs(IEnumerable<Change<ProjectResource>> changes) { Changes = changes.ToArray(); }

  public Change<ProjectResource>[] Changes { get; }
}
