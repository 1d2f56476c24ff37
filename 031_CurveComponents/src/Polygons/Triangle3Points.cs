/*
 * Wraps three point inputs into a Triangle, keeping the given order as corners A, B and C.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace CurveComponents.Polygons;

[IoId("00000000-4e6f-4042-b182-07cda8e1ed73")]
[Author("ObleDor")]
public sealed class Triangle3Points : Component
{
  public Triangle3Points() : base(new Nomen("Triangle 3 Points", "Create a triangle out of 3 corner points.", "Curve", "Polygon", 20, Rank.Hidden))
  { }

  public Triangle3Points(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Corner A", "A", "First triangle corner.").Set(new Point3d(-1.0, 0.0, 0.0));
    inputs.AddPoint("Corner B", "B", "Second triangle corner.").Set(new Point3d(1.0, 0.0, 0.0));
    // The default corners all have y = 0, so the default triangle lies in the world XZ plane
    // rather than XY.
    inputs.AddPoint("Corner C", "C", "Third triangle corner.").Set(new Point3d(0.0, 0.0, 2.0));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddTriangle("Triangle", "Tr", "Triangle connecting A, B and C points.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Point3d a);
    access.GetItem(1, out Point3d b);
    access.GetItem(2, out Point3d c);

    // The argument order sets the corner order, so edge AB runs from input A to input B.
    access.SetItem(0, new Triangle(a, b, c));
  }
}
