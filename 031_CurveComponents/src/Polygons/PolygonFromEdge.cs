/*
 * Builds a regular polygon that has a given line as one edge, on the side where a hint point lies.
 * The apothem comes from the edge length, and the centre lies that far from the edge midpoint. The
 * polygon is then drawn around a circle of that radius, and the plane centred on the polygon is
 * also output.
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
  /// Takes an edge and a centre hint to create a polygon.
  /// </summary>
  [Author("ObleDor")]
  [IoId("00000000-d525-4805-9677-31c255fa003b")]
  public sealed class PolygonFromEdge : Component
  {
    public PolygonFromEdge() :
      base(new Nomen("Polygon From Edge", "Create a regular polygon based on a single edge.",
        "Curve", "Polygon", 40, Rank.Normal))
    { }

    public PolygonFromEdge(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddLine("Edge", "Ed",
        "Edge line.",
        Grasshopper2.Parameters.Access.Item).Set(new Line(0, 0, 0, 2, 0, 0));
      inputs.AddPoint("Centre Hint", "Ch",
        "Point on polygon plane showing the side of the desired centre.",
        Grasshopper2.Parameters.Access.Item).Set(new Point3d(1, 2, 0));
      inputs.AddInteger("Sides", "Sd",
        "Number of sides.",
        new UiInteger(5, 3, 60));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPolyline("Polygon", "Pg", "Regular polygon.");
      outputs.AddPlane("Plane", "Pl", "Polygon plane.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Line edge);
      access.GetItem(1, out Point3d hint);
      access.GetItem(2, out int sides);
      access.RectifyDomain(ref sides, (3, int.MaxValue), "sides");

      // X runs from the edge midpoint toward the edge end and Y toward the hint's side. A hint on
      // the edge line gives no plane and raises the error.
      var edgePlane = new Plane(edge.PointAt(0.5), edge.To, hint);
      if (!edgePlane.IsValid)
      {
        access.AddError("Invalid Values", "The edge and centre hint do not define a valid plane");
        return;
      }

      double edgeDist = 0.5 * edge.Length;
      // halfAngle holds tan(π/sides), so centreDist is the apothem. With the default edge of
      // length 2 and five sides it is 1 / tan 36°, about 1.376, measured from the midpoint toward
      // the hint.
      double halfAngle = Math.Tan(Math.PI / sides);
      double centreDist = edgeDist / halfAngle;
      var centre = edgePlane.PointAt(0, centreDist);
      // The new X axis points from the centre back to the edge midpoint and Y runs along the edge.
      // The normal is unchanged because (−Y) × X equals X × Y.
      edgePlane = new Plane(
        origin: centre,
        xDirection: -edgePlane.YAxis,
        yDirection: edgePlane.XAxis);
      var arc = new Circle(edgePlane, centreDist);
      var polygon = Polyline.CreateCircumscribedPolygon(arc, sides);

      access.SetItem(0, polygon);
      access.SetItem(1, edgePlane);
    }
  }
}
