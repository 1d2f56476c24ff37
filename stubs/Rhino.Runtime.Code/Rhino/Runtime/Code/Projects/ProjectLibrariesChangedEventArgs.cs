// Stand-in for the host scripting core (Rhino.Runtime.Code): a change of the libraries of a project.

namespace Rhino.Runtime.Code.Projects;

public class ProjectLibrariesChangedEventArgs : EventArgs
{
}
