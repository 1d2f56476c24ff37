/*
 * Evaluates Maths.Logit, described as the inverse of the logistic function, using the same four
 * inputs as the logistic component, and graphs the preset "logit" curve in its tooltip.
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
  [IoId("00000000-4FF9-4607-86F1-C0BDC8703BA9")]
  [Author("ObleDor")]
  public sealed class Logit : Component, ICustomTooltipPainter
  {
    public Logit()
      : base(new Nomen(
        "Logit(x)",
        "Compute the inverse of the logistic function.",
        "Maths",
        "Special",
        8))
    { }
    public Logit(IReader reader)
      : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      ((Parameter<double>)inputs.AddNumber("Argument", "x", "Function argument.")).Set(new[] { 0.0 });
      // Midpoint, maximum and slope use UiNumber settings, while the argument gets a plain default
      // of 0.
      inputs.AddNumber("Midpoint", "M", "Midpoint of Logistic function.", new UiNumber(1, 0.0M, -100.0M, 100.0M));
      inputs.AddNumber("Maximum", "L", "Logistic maximum value.", new UiNumber(1, 1.0M, 0.0M, 100.0M));
      inputs.AddNumber("Slope", "k", "Logistic growth rate, or steepness.", new UiNumber(2, 1.0M, 0.0M, 10.0M));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Result", "Re", "Result of $Logit(x)$.");
    }

    protected override void Process(IDataAccess access)
    {
      // Each input is read by its index, and any missing value stops this item before the call.
      if (!access.GetItem(0, out double arg)) return;
      if (!access.GetItem(1, out double midpoint)) return;
      if (!access.GetItem(2, out double slope)) return;
      if (!access.GetItem(3, out double maxim)) return;

      // Arguments go to Maths.Logit in the same order as in the logistic component: the argument,
      // then the values from inputs 2 and 3, then the value from input 1.
      access.SetItem(0, Maths.Logit(arg, slope, maxim, midpoint));
    }

    /// <summary>
    /// The tooltip curve is preset and ignores the current inputs.
    /// </summary>
    Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter =>
      FxBundle.CreateStandardFunction("logit").Draw;
  }
}
