// Stand-in for the host scripting core (Rhino.Runtime.Code): one folder of a project with the folders and codes right under it.

namespace Rhino.Runtime.Code.Projects;

public interface IProjectShelf : ILibraryShelf<ProjectPath, ProjectCode>
{
}
