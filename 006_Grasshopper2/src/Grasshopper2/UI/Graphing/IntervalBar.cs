/*
 * Read-only data for a single interval bar, plus drawing bounds that only code in this assembly
 * may set.
 */
using Eto.Drawing;
using Grasshopper2.Data;
using Rhino.Geometry;

namespace Grasshopper2.UI.Graphing
{
  internal sealed class IntervalBar
  {
    public Site Site { get; }

    public string Category { get; }

    public string Name { get; }

    public Color Colour { get; }

    public Interval Interval { get; }

    public double Minimum { get; }

    public double Maximum { get; }

    public RectangleF Bounds { get; internal set; }
  }
}
