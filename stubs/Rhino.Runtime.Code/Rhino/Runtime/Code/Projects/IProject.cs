// Stand-in for the host scripting core (Rhino.Runtime.Code): a project: codes, libraries and resources built into a package.

namespace Rhino.Runtime.Code.Projects;

public interface IProject : ILibrary<IProjectShelf, ProjectPath, ProjectCode>
{
}
