// Stand-in for the host scripting core (Rhino.Runtime.Code): the settings of a connection to a package source.

namespace Rhino.Runtime.Code.Environments;

public class ConnectionContext
{
}
