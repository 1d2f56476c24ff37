/*
 * Immutable result for one intersection between two polylines: a parameter interval on each, plus
 * start and end points. A zero-length interval on A marks a single point hit rather than an
 * overlap.
 */
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;

namespace Grasshopper2.Geometry.Intersections
{
  public readonly struct PolylineIntersection
  {
    public PolylineIntersection(Interval a, Interval b, Point3d start, Point3d end)
    {
      A = a;
      B = b;
      Start = start;
      End = end;
    }

    public Interval A { get; }

    public Interval B { get; }

    public Point3d Start { get; }

    public Point3d End { get; }

    /// <summary>
    /// Only A's interval decides this, and B's interval is not checked.
    /// </summary>
    public bool IsOverlap => A.T0 != A.T1;

    /// <summary>
    /// For example, B from 5 to 2 is reversed, while B from 2 to 5 is not.
    /// </summary>
    public bool IsReversed => B.T0 > B.T1;

    public override string ToString()
    {
      var format = NumberFormat.Honest.Modify(maximumDecimals: 3);
      // Point results print only T0 of each interval, because A's two ends are equal.
      if (IsOverlap)
      {
        return $"Overlap A({format.Format(A.T0)} to {format.Format(A.T1)}) B({format.Format(B.T0)} to {format.Format(B.T1)})";
      }
      else
      {
        return $"Point A({format.Format(A.T0)}) B({format.Format(B.T0)})";
      }
    }
  }
}
