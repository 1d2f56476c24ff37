/*
 * Builds a regular polygon on a plane whose edge midpoints lie a given distance from the plane
 * origin. That distance is a field sampled at the origin, and the polygon is drawn around a circle
 * of that radius.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Polygons
{
  /// <summary>
  /// Creates a polygon with a certain apothem measurement.
  /// </summary>
  [Author("ObleDor")]
  [IoId("00000000-a88a-4e3b-8a31-2d22b7fc1023")]
  public sealed class PolygonApothem : Component
  {
    public PolygonApothem() :
      base(new Nomen("Polygon From Apothem", "Create a regular polygon based on the apothem.",
        "Curve", "Polygon", 40, Rank.Normal))
    { }

    public PolygonApothem(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("Base Plane", "Pl",
        "Polygon base plane.",
        Grasshopper2.Parameters.Access.Item).Set(Plane.WorldXY);
      inputs.AddField("Apothem", "Ap",
        "Apothem for polygon, as measured from the centre to the edge mid points.",
        new UiNumber(2, 1.0M, 0.1M, 100.0M));
      inputs.AddInteger("Sides", "Sd",
        "Number of sides.",
        new UiInteger(5, 3, 60));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPolyline("Polygon", "Pg", "Regular polygon.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Plane plane);
      access.GetItem(1, out Field apothem);
      access.GetItem(2, out int sides);
      // Sides is passed by reference and is kept at three or more before any geometry is built.
      access.RectifyDomain(ref sides, (3, int.MaxValue), "sides");

      // The field is read only at the plane origin, giving one scalar. Circumscribing the polygon
      // about a circle of that radius makes every edge touch the circle at its midpoint, which is
      // the apothem.
      var baseArc = new Circle(plane, apothem.ScalarAt(plane.Origin));
      var polygon = Polyline.CreateCircumscribedPolygon(baseArc, sides);
      access.SetItem(0, polygon);
    }
  }
}
