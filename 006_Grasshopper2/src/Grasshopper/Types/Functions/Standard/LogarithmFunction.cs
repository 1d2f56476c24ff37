/*
 * Computes y = log base A of ((x − B) / (C − B)), so B is a vertical asymptote and C is where y
 * crosses zero; the default reduces to ln(x). Parameters are checked once per construction, and an
 * invalid set makes every Y NaN.
 */
using System;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-7635-46A8-9300-20478247F16E")]
  public class LogarithmFunction : FunctionABC
  {
    private readonly bool _valid;

    public LogarithmFunction()
      : this(Math.E, 0.0, 1.0)
    {
    }

    public LogarithmFunction(double @base, double limit, double zero)
      : base(_nomen, @base, limit, zero)
    {
      _valid = IsValid(A, B, C);
    }

    public LogarithmFunction(IReader reader)
      : base(reader)
    {
      _valid = IsValid(A, B, C);
    }

    internal static readonly Nomen _nomen = new Nomen("Logarithm", "A logarithm with a specific base.", "Functions", "Polynomial", 5);

    private static bool IsValid(double @base, double limit, double zero)
    {
      if (double.IsNaN(@base) || double.IsNaN(limit) || double.IsNaN(zero))
        return false;

      if (@base <= 0.0 || zero <= limit)
        return false;

      return true;
    }

    public override FunctionUi Ui
    {
      get { return new LogarithmFunctionUi(this); }
    }

    /// <summary>
    /// Frames from just left of B to three spans past C. The default gives x from −0.1 to 4 and y
    /// from about −2.39 to 2.39.
    /// </summary>
    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      x0 = B - 0.1;
      x1 = C + 3.0 * (C - B);

      y1 = Y(x1) + 1.0;
      y0 = -y1;
    }

    public override Pole[] Poles(double x0, double x1)
    {
      return new [] {new Pole(B)};
    }

    public override Interval[] Holes(double x0, double x1)
    {
      // All x left of B is reported undefined, since the ratio is negative there, whatever range
      // is asked for.
      return new [] {new Interval(double.NegativeInfinity, B)};
    }

    /// <summary>
    /// With base 2, B = 1 and C = 3, Y(7) = log2(6 / 2) ≈ 1.58.
    /// </summary>
    public override double Y(double x)
    {
      if (_valid)
        return Math.Log((x - B) / (C - B), A);

      return double.NaN;
    }
  }
}
