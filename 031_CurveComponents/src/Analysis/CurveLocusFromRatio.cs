/*
 * Turns a single ratio into a curve locus. No curve is involved here, and per the input
 * description the ratio is a fraction of total length measured from the curve's start.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using System.Linq;

namespace CurveComponents.Analysis
{
  [Grasshopper2.Author("MaryK")]
  [GrasshopperIO.IoId("00000000-9DB7-43EA-8F22-87FB978D05BA")]
  public sealed class CurveLocusFromRatio : Component
  {
    /// <inheritdoc />
    public CurveLocusFromRatio() : base(new Nomen("Locus From Ratio", "Create a curve locus based on a length ratio measured along the curve.", "Curve", "Analysis", 10))
    { }

    /// <inheritdoc />
    public CurveLocusFromRatio(GrasshopperIO.IReader reader) : base(reader)
    { }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddNumber("Ratio", "Rt", "Normalised length factor, as measured from the start of the curve to the locus, and then from the locus to the end of the curve.", new UiNumber(3, 0.5m, 0m, 1m));
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurveLocus("Locus", "Lc", "Curve locus as a factor of the total length of the curve.");
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItem<double>(0, out var ratio);
      // The ratio is not clamped here, so values outside 0 to 1 reach the locus unchanged.
      access.SetItem(0, CurveLocus.FromRatio(ratio));
    }
  }
}
