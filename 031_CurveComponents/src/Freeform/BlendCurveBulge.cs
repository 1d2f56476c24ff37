/*
 * Makes the same blend as the fixed-bulge component, with two extra number inputs at indices 3 and
 * 4 that scale how far the inner control points sit from each end. Process reads all five inputs,
 * converts both guides to NURBS through their curve assistants and passes the bulges straight to
 * BlendCurveMaths.CreateBlend; a null blend becomes an error and nothing is output.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace CurveComponents.Freeform;

[IoId("00000000-a6b0-4223-a2b5-0ab4e35e59dd")]
[Author("ObleDor")]
public sealed class BlendCurveBulge : Component
{
  public BlendCurveBulge()
    : base
    (
      new Nomen
      (
        "Blend Curve Custom",
        "Create a smooth blend curve connecting the end of one guide curve to the start of another, with custom bulge factors.",
        "Curve", "Freeform",
        3, Rank.Vital
      )
    )
  {
  }

  public BlendCurveBulge(IReader reader)
    : base(reader)
  {
  }

  protected override void
  AddInputs(InputAdder inputs)
  {
    inputs.AddCurve("First Curve", "C1", "Guide curve for the start of the blend curve.", Access.Item, Requirement.MustExist)
          .Set(new Line(Point3d.Origin, new Point3d(0, 1, 0)));
    inputs.AddCurve("Second Curve", "C2", "Guide curve for the end of the blend curve.", Access.Item, Requirement.MustExist)
          .Set(new Line(new Point3d(1, 2, 0), new Point3d(2, 2, 0)));
    inputs.AddEnum<CurveContinuity>("Continuity", "Cn", "Continuity at the ends of the blend.", CurveContinuity.Curvature, Access.Item, Requirement.MustExist);
    // Defaults of 1 give exactly the blend of the fixed-bulge Blend Curve component.
    inputs.AddNumber("First Bulge", "B1", "Bulge factor at the start of the blend.", Access.Item, Requirement.MustExist).Set(1d);
    inputs.AddNumber("Second Bulge", "B2", "Bulge factor at the end of the blend.", Access.Item, Requirement.MustExist).Set(1d);
  }

  protected override void
  AddOutputs(OutputAdder outputs)
  {
    outputs.AddCurve("Blend", "Bc", "Blend curve connecting both guide curves.", Access.Item);
  }

  protected override void
  Process(IDataAccess access)
  {
    access.GetItemWithCurveAssistant(0, out var valueA, out var assistantA);
    access.GetItemWithCurveAssistant(1, out var valueB, out var assistantB);
    access.GetItem(2, out BlendContinuity continuity);
    access.GetItem(3, out double bulgeA);
    access.GetItem(4, out double bulgeB);

    var nurbsA = assistantA.ConvertToNurbsCurve(valueA);
    var nurbsB = assistantB.ConvertToNurbsCurve(valueB);
    // Each bulge multiplies the length scale at its end; with Tangency and guides 1 unit apart, a
    // first bulge of 2 puts the second control point 2 units along the first guide's end tangent
    // instead of 1.
    var blend = BlendCurveMaths.CreateBlend(nurbsA, nurbsB, continuity, bulgeA, bulgeB);
    if (blend is null)
    {
      access.AddError("Degenerate guide.", "Both guide curves need a non-zero tangent where the blend attaches.");
      return;
    }

    access.SetItem(0, blend);
  }
}
