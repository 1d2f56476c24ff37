using Clipper2Lib;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper2.Types.Shapes
{
  public sealed partial class Region
  {
    /// <summary>
    /// The part of the region outside the brep: outside the closed curves in which the brep meets
    /// the region plane. A brep that does not meet the plane in closed curves leaves the region as
    /// it is.
    /// </summary>
    public Region BooleanDifference(Brep brep) => FromPaths(Plane, ClipType.Difference, ToPaths(Plane), Section(brep));

    /// <summary>
    /// The part of the region inside the brep: inside the closed curves in which the brep meets the
    /// region plane. A brep that does not meet the plane in closed curves leaves nothing.
    /// </summary>
    public Region BooleanIntersection(Brep brep) => FromPaths(Plane, ClipType.Intersection, ToPaths(Plane), Section(brep));

    /// <summary>
    /// The area enclosed by the closed section curves of the brep in the region plane; nested curves
    /// alternate between inside and outside.
    /// </summary>
    private PathsD Section(Brep brep)
    {
      var paths = new PathsD();
      if (brep is null || !Intersection.BrepPlane(brep, Plane, Tolerance, out Curve[] curves, out _) || curves is null)
        return paths;
      foreach (var curve in curves)
        if (curve is not null && curve.IsClosed)
          paths.Add(ToPath(curve, Plane, true));
      return Clipper.BooleanOp(ClipType.Union, paths, new PathsD(), FillRule.EvenOdd, ClipperPrecision);
    }
  }
}
