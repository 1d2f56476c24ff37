/*
 * Solves ax³+bx²+cx+d = 0 for each data item through Maths.CubicRoots and writes the real roots
 * and the complex roots to two twig outputs. The coefficients of item 0 and a padded x interval
 * around its roots are kept in fields. PreProcess resets these fields before every solution, and
 * the tooltip painter reads them to graph that cubic.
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
  [IoId("00000000-93C3-4493-B951-2D6AAA3C5FCF")]
  [Author("ObleDor")]
  public sealed class CubicRoots : Component, ICustomTooltipPainter
  {
    #region fields
    /// <summary>
    /// Coefficients of the cubic drawn in the tooltip, taken from data item 0 or from the
    /// PreProcess fallback.
    /// </summary>
    private double _a;
    private double _b;
    private double _c;
    private double _d;

    /// <summary>
    /// Left and right ends of the graphed x interval.
    /// </summary>
    private double _x0;
    private double _x1;
    #endregion

    public CubicRoots()
      : base(new Nomen(
        "Cubic Roots",
        "Compute the real and complex roots of a cubic in the form $ax³+bx²+cx+d$.",
        "Maths",
        "Special",
        10))
    { }
    public CubicRoots(IReader reader)
      : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      ((Parameter<double>)inputs.AddNumber("Cubic factor", "A", "Factor for cubic portion of the polynomial.")).Set(new[] { 0.0 });
      ((Parameter<double>)inputs.AddNumber("Quadratic factor", "B", "Factor for quadratic portion of the polynomial.")).Set(new[] { 0.0 });
      ((Parameter<double>)inputs.AddNumber("Linear factor", "C", "Factor for linear portion of the polynomial.")).Set(new[] { 1.0 });
      ((Parameter<double>)inputs.AddNumber("Constant factor", "D", "Factor for constant portion of the polynomial.")).Set(new[] { 0.0 });
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Real roots", "Re", "All the real roots of the cubic.", Access.Twig);
      outputs.AddComplex("Complex roots", "Cx", "All the complex roots of the cubic.", Access.Twig);
    }

    protected override void PreProcess(Solution solution)
    {
      // Fallback cubic x³+x²−x over [-2, 1.5], which stays in place when item 0 ends in the
      // all-zero error below and never reaches the field updates.
      _a = 1.0;
      _b = 1.0;
      _c = -1.0;
      _d = 0.0;

      _x0 = -2.0;
      _x1 = 1.5;
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out double a);
      access.GetItem(1, out double b);
      access.GetItem(2, out double c);
      access.GetItem(3, out double d);

      // With a, b and c all zero the polynomial is just the constant d, so both outputs stay empty
      // and the error says whether that means no roots or every x. A zero a alone still goes to
      // the solver.
      if (a == 0.0 && b == 0.0 && c == 0.0)
      {
        if (d != 0.0)
          access.AddError("Invalid polynomial.", "A cubic with (a, b, c) factors equal to zero has no roots anywhere.");
        else
          access.AddError("Invalid polynomial.", "A cubic with (a, b, c, d) factors equal to zero has roots everywhere.");

        return;
      }

      Maths.CubicRoots(a, b, c, d, out double[] real, out Complex[] complex);
      access.SetTwig(0, real);
      access.SetTwig(1, complex);

      if (access.Index == 0)
      {
        _a = a;
        _b = b;
        _c = c;
        _d = d;

        // The interval spans the real roots plus the real parts of the complex roots.
        _x0 = real.Chain(complex.Convert(cx => cx.Real)).Lowest();
        _x1 = real.Chain(complex.Convert(cx => cx.Real)).Highest();

        // Padding is 20% of the span, with a span of at least 1. Values -1 and 2 give span 3 and
        // the interval [-1.6, 2.6]; if every value is 0 the interval is [-0.2, 0.2].
        var range = Math.Max(_x1 - _x0, 1.0);

        _x0 -= 0.2 * range;
        _x1 += 0.2 * range;
      }
    }

    Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter
    {
      get
      {
        var steps = 100;

        // Local copies let the lambda hold fixed values instead of reading fields that a later
        // solution may overwrite.
        var a = _a;
        var b = _b;
        var c = _c;
        var d = _d;

        var expr = new Func<double, double>(x => (x * x * x * a) + (x * x * b) + (x * c) + d);
        var near = _x0;
        var far = _x1;

        // The y range is the lowest and highest sampled value, so the curve fills the graph
        // vertically.
        double[] values = near.ArrayTo(far, steps).Convert(expr);

        FxBundle bundle = new FxBundle()
        {
          X = (near, far),
          Y = (values.Lowest(), values.Highest())
        };

        bundle.AddFx(expr);

        return bundle.Draw;
      }
    }
  }
}
