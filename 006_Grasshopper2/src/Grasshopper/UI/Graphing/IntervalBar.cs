/*
 * Describes one named, coloured bar over an interval with a value range; only its drawn Bounds can
 * be reassigned, and only within this assembly.
 */
using Eto.Drawing;
using Grasshopper.Data;
using Rhino.Geometry;

namespace Grasshopper.UI.Graphing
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
