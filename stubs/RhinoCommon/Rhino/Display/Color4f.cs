// Stand-in for the host SDK: Rhino.Display.Color4f, a colour of four floats. Part 043 only names it in
// a using alias, so no member is written.
namespace Rhino.Display
{
  public struct Color4f
  {
  }
}
