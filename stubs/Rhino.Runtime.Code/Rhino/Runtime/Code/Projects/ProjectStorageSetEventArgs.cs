// Stand-in for the host scripting core (Rhino.Runtime.Code): the storage a project was given.

namespace Rhino.Runtime.Code.Projects;

public class ProjectStorageSetEventArgs : EventArgs
{
}
