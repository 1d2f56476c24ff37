// Stand-in for the host SDK: Rhino.DocObjects.DimensionStyle, how text and dimensions are drawn.
using System;

namespace Rhino.DocObjects
{
  public class DimensionStyle
  {
    public enum AngleDisplayFormat
    {
      DecimalDegrees = 0,
      DegMinSec = 1,
      Radians = 2,
      Grads = 3,
    }

    public DimensionStyle() { }

    public Guid Id { get; internal set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public Font Font { get; set; }
    public double TextHeight { get; set; } = 1.0;
    public double DimensionScale { get; set; } = 1.0;
    public TextHorizontalAlignment TextHorizontalAlignment { get; set; }
    public TextVerticalAlignment TextVerticalAlignment { get; set; }
  }
}
