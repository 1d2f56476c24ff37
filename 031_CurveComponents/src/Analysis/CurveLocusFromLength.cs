/*
 * Turns a single length into a curve locus. No curve is read here, so the locus only becomes a
 * position when it is later resolved against a curve.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

namespace CurveComponents.Analysis
{
  [Grasshopper2.Author("MaryK")]
  [GrasshopperIO.IoId("00000000-0446-495F-B493-F20460EBF3B5")]
  public sealed class CurveLocusFromLength : Component
  {
    /// <inheritdoc />
    public CurveLocusFromLength() : base(new Nomen("Locus From Length", "Create a curve locus based on a length measured along the curve.", "Curve", "Analysis", 10))
    { }

    /// <inheritdoc />
    public CurveLocusFromLength(GrasshopperIO.IReader reader) : base(reader)
    { }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddNumber("Length", "Ln", "Length, as measured along the curve from the start.", new UiNumber(1, 0m, 0m, 100m));
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurveLocus("Locus", "Lc", "Curve locus based on length along the curve.");
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItem<double>(0, out var length);
      // The length is passed through unchanged, with no range check here, so values beyond a
      // curve's length reach the locus as given.
      access.SetItem(0, CurveLocus.FromLength(length));
    }
  }
}
