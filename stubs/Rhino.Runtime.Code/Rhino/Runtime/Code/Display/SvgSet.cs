// Stand-in for the host scripting core (Rhino.Runtime.Code): a pair of svg images, for the light and the dark look.

namespace Rhino.Runtime.Code.Display;

public class SvgSet
{
}
