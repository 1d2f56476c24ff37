using Rhino.Geometry;

namespace Grasshopper2.Documentation
{
  /// <summary>
  /// The horizontal and vertical extents of a diagram, in diagram units.
  /// </summary>
  internal struct DiagramDomain
  {
    public Interval IntervalX { get; set; }
    public Interval IntervalY { get; set; }
  }
}
