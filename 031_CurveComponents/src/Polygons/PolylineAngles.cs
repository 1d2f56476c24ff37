/*
 * Builds a polyline from a start point by walking segment lengths and turning angles in a plane.
 * Each segment's heading is the running sum of the angles so far, measured from the plane's X
 * axis. Each new point is the previous one plus that heading times the length.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

using Grasshopper2.Types.Numeric;

namespace CurveComponents.Polygons
{
  /// <summary>
  /// Creates a polyline out of length and angle data.
  /// </summary>
  [Author("ObleDor")]
  [IoId("00000000-0ab6-4951-a3da-65413dcef17d")]
  public sealed class PolylineAngles : Component
  {
    public PolylineAngles() :
      base(new Nomen("Polyline From Angles", "Create a polyline out of segment lengths and angles.",
        "Curve", "Line", 30, Rank.Normal))
    { }

    public PolylineAngles(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("Plane", "Pl", "Polyline base plane.",
        Grasshopper2.Parameters.Access.Item).Set(Plane.WorldXY);
      inputs.AddPoint("Start", "St", "Start point of polyline.",
        Grasshopper2.Parameters.Access.Item).Set(Point3d.Origin);
      inputs.AddNumber("Lengths", "Ln",
        "Polyline segment lengths.",
        Grasshopper2.Parameters.Access.Twig).Set(new double[] { 1, 1, 1, 1, 2, 2 });
      inputs.AddAngle("Angles", "An",
        "Polyline segment angles. Angles are measured between consecutive segments.",
        Grasshopper2.Parameters.Access.Twig).Set(
          new Angle[]
          {
            Angle.FromDegrees(0),
            Angle.FromDegrees(90),
            Angle.FromDegrees(-90),
            Angle.FromDegrees(90),
            Angle.FromDegrees(90),
            Angle.FromDegrees(90),
          });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPolyline("Polyline", "Pl",
        "Polyline created out of angled segments.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Plane plane);
      access.GetItem(1, out Point3d point);
      access.GetTwig(2, out Twig<double> lengths);
      access.GetTwig(3, out Twig<Angle> angles);

      var polyline = new Polyline { point };
      double totalAngle = double.NaN;
      for (int i = 0; i < lengths.LeafCount; i++)
      {
        // A shorter angle list reuses its last angle for the remaining lengths. With no angles j
        // is −1 and every segment is skipped, and a null length or angle skips that step without
        // turning.
        int j = Math.Min(i, angles.LeafCount - 1);
        if (j < 0 || lengths.NullAt(i) || angles.NullAt(j))
          continue;
        double newLength = lengths.ItemAt(i);
        double newAngle = angles.ItemAt(j).Radians;
        // The first angle is an absolute heading and each later one is a turn from the previous
        // segment. The defaults give headings 0, 90, 0, 90, 180 and 270 degrees, tracing
        // (0,0),(1,0),(1,1),(2,1),(2,2),(0,2),(0,0).
        if (double.IsNaN(totalAngle)) totalAngle = newAngle;
        else totalAngle += newAngle;
        double cos = Math.Cos(totalAngle);
        double sin = Math.Sin(totalAngle);
        // PointAt(cos, sin) minus the origin is cos·X + sin·Y of the plane, a unit vector because
        // the plane axes are unit length. The start point is not moved onto the plane, so the
        // segments run parallel to the plane from wherever it lies.
        Vector3d xAxis = newLength * (plane.PointAt(cos, sin) - plane.Origin);
        point += xAxis;
        polyline.Add(point);
      }

      access.SetItem(0, polyline);
    }
  }
}
