// Stand-in for the host SDK: Rhino.Display.DisplayPointAttributes, how a display point is drawn; every
// attribute may be left unset (null), in which case the next attributes in line or the default apply.
using System.Drawing;

namespace Rhino.Display
{
  public class DisplayPointAttributes
  {
    public PointStyle? PointStyle { get; set; }
    public float? Diameter { get; set; }
    public float? SecondarySize { get; set; }
    public float? StrokeWidth { get; set; }
    public float? RotationRadians { get; set; }
    public Color? FillColor { get; set; }
    public Color? StrokeColor { get; set; }
  }
}
