/*
 * Builds the arc that starts at a point heading along a tangent, read from a field at that point,
 * and ends at a second point. The two points must differ and the tangent must not be parallel to
 * the span between them.
 */
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace CurveComponents.Arcs;

[Author("ObleDor")]
[IoId("00000000-59f5-494c-887d-74c9f626d164")]
public sealed class ArcFromTangent : Component
{
  public ArcFromTangent() : base(new Grasshopper2.UI.Nomen("Arc From Tangent", "Create an arc out of two points and a tangent direction.", "Curve", "Conic", 20, (Grasshopper2.UI.Rank)43))
  { }

  public ArcFromTangent(GrasshopperIO.IReader reader) : base(reader)
  { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("First Point", "Pa", "Arc start point.", Grasshopper2.Parameters.Access.Item).Set(Point3d.Origin);
    var norm = new Vector3d(0.0, 0.0, 1.0);
    inputs.AddField("Tangent Vector", "Ta", "Arc tangent at start.", Grasshopper2.Parameters.Access.Item).Set(norm);
    inputs.AddPoint("Second Point", "Pb", "Arc end point.", Grasshopper2.Parameters.Access.Item).Set(new Point3d(1.0, 1.0, 0.0));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddArc("Arc", "Ar", "Arc defined by two points and a tangent.", Grasshopper2.Parameters.Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Point3d pa);
    access.GetItem(1, out Grasshopper2.Types.Fields.Field ta);
    access.GetItem(2, out Point3d pb);
    access.VerifyNonCoincident(pa, pb, "start point", "end point");

    // The tangent field is sampled at the start point, where the arc leaves.
    var dataTa = ta.VectorAt(pa);
    // A tangent along the span would make the arc a straight segment, so it is refused.
    access.VerifyNonParallel(dataTa, pb - pa, 1e-32, "tangent", "span");
    access.SetItem(0, new Arc(pa, dataTa, pb));
  }
}
