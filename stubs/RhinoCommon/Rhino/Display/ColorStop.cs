// Stand-in for the host SDK: Rhino.Display.ColorStop, a colour at a position of a gradient.
using System.Drawing;

namespace Rhino.Display
{
  public struct ColorStop
  {
    public ColorStop(Color color, double t)
    {
      Color = color;
      Position = t;
    }

    public Color Color { get; set; }
    public double Position { get; set; }
  }
}
