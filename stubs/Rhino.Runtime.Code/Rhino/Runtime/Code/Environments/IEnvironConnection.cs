// Stand-in for the host scripting core (Rhino.Runtime.Code): a connection to a package environment.

namespace Rhino.Runtime.Code.Environments;

public interface IEnvironConnection
{
}
