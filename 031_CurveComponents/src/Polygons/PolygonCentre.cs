/*
 * Reports three centres of a polyline treated as a polygon: the plain average of its corners, the
 * length-weighted average of its edge midpoints, and the area centroid. The centroid uses shoelace
 * sums in world XY. Polygons off that plane are first mapped onto a fitted plane and flattened,
 * and the result is mapped back.
 */
using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Polygons
{
  /// <summary>
  /// Gets the vertex and edge centre of a polygon.
  /// </summary>
  [Author("ObleDor")]
  [IoId("00000000-45a2-4636-a5f9-7ff66626e0f3")]
  public sealed class PolygonCentre : Component
  {
    public PolygonCentre() :
      base(new Nomen("Polygon Centre", "Compute the various centres of a polygon.",
        "Curve", "Analysis", 3, Rank.Normal))
    { }

    public PolygonCentre(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var pentagon = new Polyline();
      // Six points at 0 to 360 degrees in 72 degree steps, so the last point repeats the first and
      // the default pentagon of radius 2 is closed.
      for (int i = 0; i < 6; i++)
      {
        double angle = 2 * Math.PI * i / 5;
        pentagon.Add(2 * Math.Cos(angle), 2 * Math.Sin(angle), 0);
      }

      inputs.AddPolyline("Polyline", "Pl",
        "Polygon outline.",
        Grasshopper2.Parameters.Access.Item).Set(pentagon);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Vertex Centre", "Vc", "Average of all vertices.");
      outputs.AddPoint("Edge Centre", "Ec", "Average of all edges.");
      outputs.AddPoint("Mass Centre", "Mc", "Area mass centre, only defined for planar polygons.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Polyline polygon);

      access.SetItem(0, VertexCenter(polygon));
      access.SetItem(1, EdgeCenter(polygon));
      access.SetItem(2, AreaCenter(polygon, access));
    }

    private Point3d VertexCenter(Polyline polygon)
    {
      // A closed polyline repeats its first point at the end, and dropping it avoids counting the
      // start twice; for the default pentagon, 6 points become 5 averaged corners.
      int count = polygon.Count;
      if (polygon.IsClosed) count--;
      double weight = 1.0 / count;
      var center = weight * polygon[0];
      for (int i = 1; i < count; i++)
        center += weight * polygon[i];
      return center;
    }

    private Point3d EdgeCenter(Polyline polygon)
    {
      var center = Point3d.Origin;
      double length = 0;
      // Each edge adds its midpoint times its length, and dividing by the total length gives the
      // centre of a uniform wire. This differs from the corner average when edge lengths differ.
      for (int i = 0; i < polygon.Count - 1; i++)
      {
        var vertex0 = polygon[i];
        var vertex1 = polygon[i + 1];
        double dist = vertex0.DistanceTo(vertex1);
        length += dist;
        center += 0.5 * dist * (vertex0 + vertex1);
      }
      center /= length;
      return center;
    }

    private Point3d AreaCenter(Polyline polygon, IDataAccess access)
    {
      if (!polygon.IsClosed)
      {
        access.AddWarning("Open Polygon", "Area centres are not defined for open polygons.");
        // The closing point goes onto a copy, so the caller's polyline is left unchanged.
        polygon = polygon.Duplicate();
        polygon.Add(polygon[0]);
      }

      bool xyPlanar = true;
      for (int i = 1; i < polygon.Count; i++)
        if (Math.Abs(polygon[i].Z) > 1e-8)
        {
          xyPlanar = false;
          break;
        }

      Transform toXY = Transform.Identity;
      Transform fromXY = toXY;

      if (!xyPlanar)
      {
        // The copy is moved so the fitted plane lies on world XY, then projected flat to drop the
        // Z of points that sit off the fitted plane.
        if (Plane.FitPlaneToPoints(polygon, out Plane fitPlane, out _) == PlaneFitResult.Failure)
        {
          access.AddWarning("Non-Planar Polygon", "Plane fit failure for area centre.");
          return Point3d.Unset;
        }
        toXY = Transform.PlaneToPlane(fitPlane, Plane.WorldXY);
        fromXY = Transform.PlaneToPlane(Plane.WorldXY, fitPlane);
        polygon = polygon.Duplicate();
        polygon.Transform(toXY);
        polygon.Transform(Transform.PlanarProjection(Plane.WorldXY));
      }

      // c is the signed area. For the square (0,0),(1,0),(1,1),(0,1) the cross terms sum to 2, so
      // c is 1. cx and cy each sum to 3, and 3 / 6 gives 0.5. Clockwise order makes c and both
      // sums negative, so the centroid is the same.
      double c = 0.0;
      for (int i = 0; i < polygon.Count - 1; i++)
      {
        double x0 = polygon[i].X;
        double y0 = polygon[i].Y;
        double x1 = polygon[i + 1].X;
        double y1 = polygon[i + 1].Y;

        c += 0.5 * (x0 * y1 - x1 * y0);
      }

      double cx = 0.0;
      double cy = 0.0;
      for (int i = 0; i < polygon.Count - 1; i++)
      {
        double x0 = polygon[i].X;
        double y0 = polygon[i].Y;
        double x1 = polygon[i + 1].X;
        double y1 = polygon[i + 1].Y;

        cx += (x0 + x1) * (x0 * y1 - x1 * y0);
        cy += (y0 + y1) * (x0 * y1 - x1 * y0);
      }
      cx /= 6 * c;
      cy /= 6 * c;

      var center = new Point3d(cx, cy, 0);
      if (!xyPlanar)
        center.Transform(fromXY);

      return center;
    }
  }
}
