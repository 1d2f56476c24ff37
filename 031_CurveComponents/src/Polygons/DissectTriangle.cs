/*
 * Exposes the three corners of a triangle as separate point outputs, in the triangle's own A, B, C
 * order.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace CurveComponents.Polygons;

[IoId("00000000-a2e5-46e4-abcd-7cd54c852081")]
[Author("ObleDor")]
public sealed class DissectTriangle : Component
{
  public DissectTriangle()
    : base(new Nomen("Dissect Triangle", "Dissect a triangle into its component parts.", "Curve", "Polygon", 21))
  { }

  public DissectTriangle(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // With this default right triangle, the outputs are (0,0,0), (1,0,0) and (1,1,0).
    inputs.AddTriangle("Triangle", "Tr", "Triangle to dissect.").Set(new Triangle(Point3d.Origin, new Point3d(1.0, 0.0, 0.0), new Point3d(1.0, 1.0, 0.0)));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPoint("First Corner", "Pa", "First corner point of the triangle.");
    outputs.AddPoint("Second Corner", "Pb", "Second corner point of the triangle.");
    outputs.AddPoint("Third Corner", "Pc", "Third corner point of the triangle.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Triangle triangle);

    // Outputs Pa, Pb and Pc follow the triangle's A, B and C, so corner order is kept rather than
    // sorted.
    access.SetItem(0, triangle.A);
    access.SetItem(1, triangle.B);
    access.SetItem(2, triangle.C);
  }
}
