// Stand-in for the host SDK: Rhino.Geometry.Intersect.IntersectionEvent, one point or overlap of a
// curve intersection.
namespace Rhino.Geometry.Intersect
{
  public class IntersectionEvent
  {
    internal bool _overlap;
    public bool IsPoint => !_overlap;
    public bool IsOverlap => _overlap;
    public Point3d PointA { get; internal set; }
    public Point3d PointB { get; internal set; }
    public double ParameterA { get; internal set; }
    public double ParameterB { get; internal set; }
    public Interval OverlapA { get; internal set; }
    public Interval OverlapB { get; internal set; }

  }
}
