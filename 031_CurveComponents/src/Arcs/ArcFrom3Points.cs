/*
 * Outputs the arc that starts at the first point, passes through the second and ends at the third,
 * once the three points are checked not to lie on one line.
 */
using Grasshopper2.Components;
using Rhino.Geometry;

namespace CurveComponents.Arcs;

[Author("ObleDor")]
[IoId("00000000-a939-4b3d-b810-6a912a0dd394")]
public sealed class ArcFrom3Points : Component
{
  public ArcFrom3Points() : base(new Grasshopper2.UI.Nomen("Arc 3 Points", "Create an arc out of three non-coincident points.", "Curve", "Conic", 20, (Grasshopper2.UI.Rank)173))
  { }

  public ArcFrom3Points(GrasshopperIO.IReader reader) : base(reader)
  { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("First Point", "Pa", "Arc start point.", Grasshopper2.Parameters.Access.Item).Set(Point3d.Origin);
    inputs.AddPoint("Second Point", "Pb", "Arc interior point.", Grasshopper2.Parameters.Access.Item).Set(new Point3d(1, 0, 0));
    inputs.AddPoint("Third Point", "Pc", "Arc end point.", Grasshopper2.Parameters.Access.Item).Set(new Point3d(0, 1, 0));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddArc("Arc", "Ar", "Arc defined by the three points.", Grasshopper2.Parameters.Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Point3d pointA);
    access.GetItem(1, out Point3d pointB);
    access.GetItem(2, out Point3d pointC);
    // Three collinear points fit no circle, so they are checked before the arc is constructed.
    access.VerifyNonColinear(pointA, pointB, pointC, "first point", "second point", "third point");

    // The middle point only fixes the curvature; the arc runs from pointA to pointC through it.
    access.SetItem(0, new Arc(pointA, pointB, pointC));
  }
}
