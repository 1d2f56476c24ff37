// Stand-in for the older node editor's SDK: maps points onto a plane for the planar solvers.
using System.Collections.Generic;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Geometry
{
  public static class TwoDUtil
  {
    public static string LastError { get; private set; }

    /// <summary>
    /// Makes one node per point, in point order and tagged with the point's index, holding its
    /// coordinates in the plane. An unset or invalid plane is replaced by the plane fitted through
    /// the points. xfrm maps the plane onto the world XY plane; xfrmInv maps back.
    /// </summary>
    public static bool MapPointsToPlane(List<GH_Point> points, ref Plane plane, ref Transform xfrm, ref Transform xfrmInv, ref Node2List nodes)
    {
      LastError = null;
      if (points is null || points.Count == 0)
      {
        LastError = "No points to map";
        return false;
      }
      var locations = new List<Point3d>(points.Count);
      foreach (var point in points)
      {
        if (point is null || !point.IsValid)
        {
          LastError = "Invalid points cannot be mapped";
          return false;
        }
        locations.Add(point.Value);
      }
      if (!plane.IsValid)
      {
        if (locations.Count < 3 || Plane.FitPlaneToPoints(locations, out plane) != PlaneFitResult.Success)
        {
          plane = new Plane(locations[0], Vector3d.ZAxis);
          if (locations.Count >= 3 && !plane.IsValid)
          {
            LastError = "A plane could not be fitted through the points";
            return false;
          }
        }
      }
      xfrm = Transform.PlaneToPlane(plane, Plane.WorldXY);
      xfrmInv = Transform.PlaneToPlane(Plane.WorldXY, plane);
      nodes = new Node2List();
      for (int i = 0; i < locations.Count; i++)
      {
        var p = locations[i];
        p.Transform(xfrm);
        nodes.Add(new Node2(p.X, p.Y, i));
      }
      return true;
    }
  }
}
