// Stand-in for the host scripting core (Rhino.Runtime.Code): the light or dark look.

namespace Rhino.Runtime.Code.Display;

public enum Appearance
{
  Light,
  Dark,
}
