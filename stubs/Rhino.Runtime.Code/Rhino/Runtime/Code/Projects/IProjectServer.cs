// Stand-in for the host scripting core (Rhino.Runtime.Code): the kind of project a platform builds (e.g. a plug-in of the host).

namespace Rhino.Runtime.Code.Projects;

public interface IProjectServer
{
}
