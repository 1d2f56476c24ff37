// Stand-in for the host SDK: Rhino.Display.ColorGradient, a linear or radial colour gradient between
// two points, with its colour stops.
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Display
{
  public class ColorGradient
  {
    ColorStop[] m_stops = new ColorStop[0];

    public ColorGradient() { }

    public GradientType GradientType { get; set; }
    public double Repeat { get; set; }
    public Point3d StartPoint { get; set; }
    public Point3d EndPoint { get; set; }

    /// <summary>The stops, ordered by position.</summary>
    public void SetColorStops(IEnumerable<ColorStop> stops) => m_stops = stops.OrderBy(s => s.Position).ToArray();

    internal ColorGradient Duplicate() =>
      new ColorGradient { GradientType = GradientType, Repeat = Repeat, StartPoint = StartPoint, EndPoint = EndPoint, m_stops = m_stops };
  }
}
