// Stand-in for the host scripting core (Rhino.Runtime.Code): a font.

namespace Rhino.Runtime.Code.Display;

public struct Font
{
}
