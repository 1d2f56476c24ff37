/*
 * Builds the medial triangle of a triangle, whose corners lie at the midpoints of the edges AB, BC
 * and CA.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

namespace CurveComponents.Polygons;

[IoId("00000000-aa91-422b-8934-3d37b44b7373")]
[Author("ObleDor")]
public sealed class MedialTriangle : Component
{
  public MedialTriangle()
    : base(new Nomen("Medial Triangle", "Create a triangle whose corners are at the midpoints of another triangle.", "Curve", "Polygon", 20))
  { }

  public MedialTriangle(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddTriangle("Triangle", "Tr", "Base triangle.").Set(new Triangle(Rhino.Geometry.Point3d.Origin, new(2.0, 0.0, 0.0), new(1.0, 2.0, 0.0)));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddTriangle("Triangle", "Mt", "Medial triangle.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Triangle triangle);
    // PointAt(0.5) is the midpoint of each edge. The default triangle (0,0,0), (2,0,0), (1,2,0)
    // gives (1,0,0), (1.5,1,0) and (0.5,1,0), with every edge half as long as the original.
    access.SetItem(0, new Triangle(triangle.AB.PointAt(0.5), triangle.BC.PointAt(0.5), triangle.CA.PointAt(0.5)));
  }
}
