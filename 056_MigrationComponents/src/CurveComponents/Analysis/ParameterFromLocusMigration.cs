/*
 * A migration-aide component that takes a curve and a locus on it and outputs the curve parameter
 * that the locus resolves to. Process reads the curve together with its curve assistant and hands
 * both to the locus's ResolveToParameter. It then either writes the parameter to the single output
 * or reports an error.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace CurveComponents.Analysis;

[IoId("00000000-909c-4f13-82d0-f628766a3372")]
[Author("ObleDor")]
public sealed class ParameterFromLocusMigration : MigrationAideComponent
{
  internal const string Id = "00000000-909c-4f13-82d0-f628766a3372";

  public ParameterFromLocusMigration() : base("Parameter From Locus", "Resolve a curve locus to the parameter value it represents on its curve.",
    "Curve", "Analysis", 1, 0)
  {
  }

  public ParameterFromLocusMigration(IReader reader) : base(reader, 1, 0)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddCurve("Curve", "Cr", "Curve the locus belongs to.", Grasshopper2.Parameters.Access.Item);
    inputs.AddCurveLocus("Locus", "Lc", "Locus to resolve.", Grasshopper2.Parameters.Access.Item);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddNumber("Parameter", "t", "Curve parameter at the locus.", Grasshopper2.Parameters.Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    // The curve arrives as a plain object with an assistant, and both go to the locus, which does
    // the resolving.
    access.GetItemWithCurveAssistant(0, out object curve, out ICurveAssistant assistant);
    access.GetItem(1, out CurveLocus locus);
    // On failure an error is added and the output is left unset for this solution.
    if (locus.ResolveToParameter(curve, assistant, out double parameter) == false)
    {
      access.AddError("Invalid Locus", "The locus could not be resolved on this curve.");
      return;
    }

    access.SetItem(0, parameter);
  }
}
