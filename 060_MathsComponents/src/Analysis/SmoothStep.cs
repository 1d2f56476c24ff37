/*
 * Turns a number x and an integer order into a smoothstep value and its slope. Process clamps x to
 * the unit interval itself. It then picks, by order, a matching pair of Maths value and derivative
 * functions, so both outputs come from the same polynomial. The tooltip painter draws the standard
 * smootherstep function whichever order is selected.
 */
using System.ComponentModel;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Imaging;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using Grasshopper2.Doc.Attributes;
using Etx = Grasshopper2.Eto.Drawing;
using Context = Grasshopper2.Eto.Drawing.Context;

namespace MathsComponents.Analysis;

[IoId("00000000-9907-42EB-A092-4B42B14BFB9E")]
[Author("ObleDor")]
public sealed class SmoothStep : Grasshopper2.Components.Component, ICustomTooltipPainter
{
  public SmoothStep()
    : base(
      new Nomen("Smooth(x)"
        , "Apply the SmoothStep function to a value."
        , "Maths"
        , "Special"
        , 8
        , Rank.Obscure
      )
    ) { }

  public SmoothStep(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs) 
  {
    // The UI number is bounded to 0..1, but wired inputs can fall outside that range, which is why
    // Process does its own clamping.
    inputs.AddNumber( "Argument"
      , "x"
      , "Function argument."
      , new UiNumber(2, 0m, lower: 0m, upper: 1));

    // SetEnum maps the integer input onto Order, so the accepted integers are the enum's
    // underlying values 3, 5 and 7.
    inputs
     .AddInteger("Order"
        , "Or"
        , "Type of smoothing function (3=SmoothStep, 5=SmootherStep or 7=SmoothestStep)."
        )
     .SetEnum<Order>(Order.Smooth);
  }

  protected override void AddOutputs(OutputAdder outputs) 
  {
    outputs.AddNumber("Result", "y", "Result of smoothing function.");
    outputs.AddNumber("Derivative", "d", "Derivative of smoothing function.");
  }

  protected override void Process(IDataAccess access)
  {
    if (!access.GetItem(0, out double x)) return;
    if (!access.GetItem(1, out Order o)) return;

    // Outside the open unit interval the curve is flat and Maths is never called. For example, x =
    // -0.2 gives y 0 and d 0, and x = 1.3 gives y 1 and d 0.
    if (x <= 0)
    {
      access.SetItem(0, 0.0);
      access.SetItem(1, 0.0);
      return;
    }
    if (x >= 1)
    {
      access.SetItem(0, 1.0);
      access.SetItem(1, 0.0);
      return;
    }

    switch (o)
    {
      case Order.Smooth:
        access.SetItem(0, Maths.SmoothStep(x));
        access.SetItem(1, Maths.SmoothStepDerivative(x));
        break;
      case Order.Smoother:
        access.SetItem(0, Maths.SmootherStep(x));
        access.SetItem(1, Maths.SmootherStepDerivative(x));
        break;
      case Order.Smoothest:
        access.SetItem(0, Maths.SmoothestStep(x));
        access.SetItem(1, Maths.SmoothestStepDerivative(x));
        break;
      // Any order other than 3, 5 or 7 reaches this branch and throws.
      default: throw new Exception($"Unrecognised polynomial smoothing" + $" order: {o}");
    }
  }

  // Set up a custom tooltip painter for the component 
  Action<Context, Rectangle> ICustomTooltipPainter.TooltipPainter => FxBundle
    .CreateStandardFunction("smootherstep")
    .Draw;

  public enum Order
  {
    [UiName("Smooth (x³)")] Smooth = 3,
    [UiName("Smoother (x⁵)")] Smoother = 5,
    [UiName("Smoothest (x⁷)")] Smoothest = 7,
  }
}
