// Stand-in for the host scripting core (Rhino.Runtime.Code): the libraries a project was given.

namespace Rhino.Runtime.Code.Projects;

public class ProjectLibrariesSetEventArgs : EventArgs
{
}
