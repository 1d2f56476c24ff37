/*
 * Represents y = A·x + B, with A the slope and B the intercept, and can be built from two points.
 * Its derivative is the constant A and its integral a polynomial.
 */
using System;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-1F4C-4573-BAFE-B7AD1161B98A")]
  public class LinearFunction : FunctionAB, IPolynomial
  {
    private static readonly Nomen _nomen = new Nomen("Linear", "A linear mapping from x to y.", "Functions", "Polynomial", 0, Rank.Important);

    public LinearFunction()
      : this(1.0, 0.0)
    {
    }

    public LinearFunction(double slope, double intercept)
      : base(_nomen, slope, intercept)
    {
    }

    public LinearFunction(IReader reader)
      : base(reader)
    {
    }

    /// <summary>
    /// Points are ordered by x first. Points whose x values lie within 1e-64 of each other describe
    /// a vertical line, which yields a function with NaN slope and intercept. For (1, 3) and (3,
    /// 7), m = 4 / 2 = 2 and c = 3 − 2·1 = 1.
    /// </summary>
    public static LinearFunction FromPoints(Point2d a, Point2d b)
    {
      if (a.X > b.X)
        Maths.Swap(ref a, ref b);

      var x0 = a.X;
      var y0 = a.Y;
      var x1 = b.X;
      var y1 = b.Y;

      var m = double.NaN;
      var c = double.NaN;
      if (Math.Abs(x0 - x1) < 1e-64)
        return new LinearFunction(m, c);

      try
      {
        m = (y1 - y0) / (x1 - x0);
        c = y0 - m * x0;
      }
      catch
      {
        // Ignore, nothing we can do about it.
      }

      return new LinearFunction(m, c);
    }

    public override string Notation
    {
      get
      {
        // A slope of zero leaves out the x term.
        if (A.Equals(0.0))
          return Num(B, false, false);

        return Num(A, false, false) + "·x" + Num(B, true, true);
      }
    }

    public override FunctionUi Ui
    {
      get { return new LinearFunctionUi(this); }
    }

    public override double Y(double x)
    {
      return A * x + B;
    }

    protected override Function EmitDerivative()
    {
      return A; // Constant function.
    }
    /// <summary>
    /// A zero slope integrates to B·x, which is itself linear. Otherwise the coefficients go to
    /// MathNet lowest degree first; for A = 2 and B = 1 the integral is x² + x, with coefficients
    /// {0, 1, 1}.
    /// </summary>
    protected override Function EmitIntegral()
    {
      if (A.Equals(0.0))
        return new LinearFunction(B, 0.0);

      var coefficients = new MathNet.Numerics.Polynomial(new[] { B, A }).Integrate().Coefficients;
      return new PolynomialFunction(coefficients);
    }

    /// <summary>
    /// Lowest degree first: intercept, then slope.
    /// </summary>
    double[] IPolynomial.Coefficients
    {
      get { return new [] { B, A }; }
    }
  }
}
