/*
 * Evaluates Maths.DiGamma for one number per data item, with input x defaulting to 1, and graphs
 * the preset digamma curve in its tooltip.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using System.Drawing;
using System.Numerics;

namespace MathsComponents.Analysis
{
  [IoId("00000000-1268-4299-836d-be7f3865d99b")]
  [Author("ObleDor")]
  public sealed class DiGamma : Component, ICustomTooltipPainter
  {
    public DiGamma()
      : base(new Nomen(
        "DiGamma(x)",
        "Compute the real component of a di-gamma function.",
        "Maths",
        "Special",
        10))
    { }
    public DiGamma(IReader reader)
      : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      ((Parameter<double>)inputs.AddNumber("Argument", "x", "Di-Gamma argument.")).Set(new[] { 1.0 });
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Di-Gamma", "Rg", "Di-Gamma result.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out double arg);

      // Only the real value from Maths.DiGamma is written, because this component has no complex
      // output.
      access.SetItem(0, Maths.DiGamma(arg));
    }

    /// <summary>
    /// The tooltip draws the preset "digamma" graph, which looks the same whatever the inputs are.
    /// </summary>
    Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter => 
      FxBundle.CreateStandardFunction("digamma").Draw;
  }
}
