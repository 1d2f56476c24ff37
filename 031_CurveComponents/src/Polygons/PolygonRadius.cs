/*
 * Builds a regular polygon on a plane with its corners a given distance from the plane origin, the
 * distance being a field sampled at that origin.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Rhino.Geometry;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;
using GrasshopperIO;

namespace CurveComponents.Polygons
{
  /// <summary>
  /// Creates a polygon with a certain radius.
  /// </summary>
  [Author("ObleDor")]
  [IoId("00000000-0e48-48a5-8763-02a96be13118")]
  public sealed class PolygonRadius : Component
  {
    public PolygonRadius() :
      base(new Nomen("Polygon From Radius", "Create a regular polygon based on a radius.",
        "Curve", "Polygon", 40, Rank.Normal))
    { }

    public PolygonRadius(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("Base Plane", "Pl",
        "Polygon base plane.",
        Grasshopper2.Parameters.Access.Item).Set(Plane.WorldXY);
      inputs.AddField("Radius", "Rd",
        "Radius for polygon, as measured from the centre to the corners.",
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
      access.GetItem(1, out Field radius);
      access.GetItem(2, out int sides);
      // Sides is passed by reference and is kept at three or more.
      access.RectifyDomain(ref sides, (3, int.MaxValue), "sides");

      // An inscribed polygon puts every corner on the circle, so the radius is the corner
      // distance. With five sides and radius 2, each edge is 4·sin 36°, about 2.351.
      var baseArc = new Circle(plane, radius.ScalarAt(plane.Origin));
      var polygon = Polyline.CreateInscribedPolygon(baseArc, sides);
      access.SetItem(0, polygon);
    }
  }
}
