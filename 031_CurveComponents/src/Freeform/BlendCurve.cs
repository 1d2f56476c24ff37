/*
 * Grasshopper component that joins the end of one guide curve to the start of another with a blend
 * of the chosen continuity. Process converts both guides to NURBS through their curve assistants
 * and hands them to BlendCurveMaths.CreateBlend with both bulge factors fixed at 1; a null result
 * becomes an error and the output stays unset.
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

[IoId("00000000-62a2-4ff9-be42-a836912cab63")]
[Author("ObleDor")]
public sealed class BlendCurve : Component
{
  public BlendCurve()
    : base
    (
      new Nomen
      (
        "Blend Curve",
        "Create a smooth blend curve connecting the end of one guide curve to the start of another.",
        "Curve", "Freeform",
        3, Rank.Vital
      )
    )
  {
  }

  public BlendCurve(IReader reader)
    : base(reader)
  {
  }

  protected override void
  AddInputs(InputAdder inputs)
  {
    // The default guides end at (0,1,0) and start at (1,2,0), so the default blend bridges a gap
    // of about 1.41 units.
    inputs.AddCurve("First Curve", "Ca", "Guide curve for the start of the blend curve.", Access.Item, Requirement.MustExist)
          .Set(new Line(Point3d.Origin, new Point3d(0, 1, 0)));
    inputs.AddCurve("Second Curve", "Cb", "Guide curve for the end of the blend curve.", Access.Item, Requirement.MustExist)
          .Set(new Line(new Point3d(1, 2, 0), new Point3d(2, 2, 0)));
    inputs.AddEnum<CurveContinuity>("Continuity", "Bc", "Blend continuity.", CurveContinuity.Curvature, Access.Item, Requirement.MustExist);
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

    var nurbsA = assistantA.ConvertToNurbsCurve(valueA);
    var nurbsB = assistantB.ConvertToNurbsCurve(valueB);
    var blend = BlendCurveMaths.CreateBlend(nurbsA, nurbsB, continuity, bulgeA: 1, bulgeB: 1);
    // Null also comes back when a guide failed to convert, not only for a zero tangent.
    if (blend is null)
    {
      access.AddError("Degenerate guide.", "Both guide curves need a non-zero tangent where the blend attaches.");
      return;
    }

    access.SetItem(0, blend);
  }
}
