// Stand-in for the host scripting core (Rhino.Runtime.Code): the publisher of a package.

namespace Rhino.Runtime.Code.Platform;

public class Publisher
{
}
