/*
 * Turns one circle into two regular polygons with the same number of sides: one with its corners
 * on the circle and one whose edges touch it.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Rhino.Geometry;
using Grasshopper2.UI;
using GrasshopperIO;

namespace CurveComponents.Polygons
{
  /// <summary>
  /// Takes a circle and calculates inscribed and circumscribed polygons.
  /// </summary>
  [Author("ObleDor")]
  [IoId("00000000-d9c0-47d5-bd28-58cb05b09105")]
  public sealed class PolygonFromCircle : Component
  {
    public PolygonFromCircle() :
      base(new Nomen("Polygon From Circle", "Create the inscribed and circumscribed polygons of a circle.",
        "Curve", "Polygon", 40, Rank.Normal))
    { }

    public PolygonFromCircle(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCircle("Circle", "Ci",
        "Polygon base circle.",
        Grasshopper2.Parameters.Access.Item).Set(new Circle(Plane.WorldXY, 1));
      inputs.AddInteger("Sides", "Sd",
        "Number of sides.",
        new UiInteger(6, 3, 60));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPolyline("Inscribed Polygon", "Pi", "Polygon inside the circle.");
      outputs.AddPolyline("Circumscribed Polygon", "Po", "Polygon outside the circle.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Circle arc);
      access.GetItem(1, out int sides);
      // Sides may be adjusted here so it is never below three before both polygons are built.
      access.RectifyDomain(ref sides, (3, int.MaxValue), "sides");

      // Both polygons share the circle's plane and centre. For six sides on a unit circle the
      // inscribed corners lie at distance 1 and the circumscribed ones at about 1.155, which is 1
      // / cos 30°.
      access.SetItem(0, Polyline.CreateInscribedPolygon(arc, sides));
      access.SetItem(1, Polyline.CreateCircumscribedPolygon(arc, sides));
    }
  }
}
