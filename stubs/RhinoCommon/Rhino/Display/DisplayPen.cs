// Stand-in for the host SDK: Rhino.Display.DisplayPen, how curves are drawn (colour, thickness, caps,
// joins and dash pattern).
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Display
{
  public class DisplayPen
  {
    float[] m_pattern = new float[0];

    public DisplayPen() { }

    public Color Color { get; set; } = Color.Black;
    public float Thickness { get; set; } = 1f;
    public CoordinateSystem ThicknessSpace { get; set; } = CoordinateSystem.Screen;
    public LineCapStyle CapStyle { get; set; } = LineCapStyle.Round;
    public LineJoinStyle JoinStyle { get; set; } = LineJoinStyle.Round;
    public bool PatternBySegment { get; set; }
    public bool PatternLengthInWorldUnits { get; set; }

    /// <summary>Dash and gap lengths, alternating.</summary>
    public void SetPattern(IEnumerable<float> dashesAndGaps) => m_pattern = dashesAndGaps?.ToArray() ?? new float[0];
  }
}
