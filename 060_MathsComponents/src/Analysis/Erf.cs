/*
 * Evaluates the error function through Maths.Erf for one number per data item, with the input
 * defaulting to 0, and graphs the preset "erf" curve in its tooltip.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Graphing;
using System.Drawing;
using System.Numerics;

namespace MathsComponents.Analysis
{
  [IoId("00000000-A03F-4381-BE16-DC63660D879A")]
  [Author("ObleDor")]
  public sealed class Erf : Component, ICustomTooltipPainter
  {
    public Erf()
      : base(new Nomen(
        "Error(x)",
        "Compute the error function $Erf(x)$.",
        "Maths",
        "Special",
        8))
    { }
    public Erf(IReader reader)
      : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      ((Parameter<double>)inputs.AddNumber("Argument", "x", "Function argument.")).Set(new[] { 0.0 });
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Error", "Er", "Result of $Erf(x)$.");
    }
    
    protected override void Process(IDataAccess access)
    {
      // A missing argument ends this item with no output rather than evaluating anything.
      if (!access.GetItem(0, out double arg)) return;

      access.SetItem(0, Maths.Erf(arg));
    }

    /// <summary>
    /// The tooltip graph is fixed and does not follow the current input.
    /// </summary>
    Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter =>
      FxBundle.CreateStandardFunction("erf").Draw;
  }
}
