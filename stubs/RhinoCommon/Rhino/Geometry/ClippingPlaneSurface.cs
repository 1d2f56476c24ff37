// Stand-in for the host SDK: Rhino.Geometry.ClippingPlaneSurface, the plane surface of a clipping plane object.
namespace Rhino.Geometry
{
  public class ClippingPlaneSurface : PlaneSurface
  {
    internal ClippingPlaneSurface(Plane plane, Interval xExtents, Interval yExtents) : base(plane, xExtents, yExtents) { }
  }
}
