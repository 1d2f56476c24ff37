// Stand-in for the host scripting core (Rhino.Runtime.Code): the libraries a project was given, with the ones it had before.

namespace Rhino.Runtime.Code.Projects;

public class ProjectLibrariesSetEventArgs : EventArgs
{
  public ProjectLibrariesSetEventArgs(ProjectLibraries previous) { Previous = previous; }

  public ProjectLibraries Previous { get; }
}
