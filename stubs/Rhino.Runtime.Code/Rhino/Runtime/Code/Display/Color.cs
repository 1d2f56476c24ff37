// Stand-in for the host scripting core (Rhino.Runtime.Code): a colour.

namespace Rhino.Runtime.Code.Display;

public struct Color
{
}
