/*
 * Models a scaled, shifted sinc wave A·sin(u)/u + C, where u = D·x − B. It evaluates the wave and
 * its derivative and lets the wave be edited with two canvas grips. The UI class puts a base grip
 * on the peak and a unit grip on the first zero crossing. CreateFromArguments passes their
 * locations to FromPoints, which inverts that placement so the curve runs through both grips.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Functions.Standard
{
  /// <summary>Equation for the sinc function f(x) = A·sin(D·x − B)/(D·x − B) + C.</summary>
  [IoId("00000000-ABB5-444C-931E-2546942AB678")]
  public class SincFunction : FunctionABCD
  {
    #region Construct & Evaluate
    internal static readonly UI.Nomen _nomen = new UI.Nomen("Sinc", "A periodic sinus-cardinalis wave with a decaying amplitude.", "Functions", "Periodic", 1, UI.Rank.Obscure);

    /// <summary>
    /// The defaults are amplitude 1, frequency π and no shift or constant, so u = π·x and the first
    /// zero falls at x = 1.
    /// </summary>
    public SincFunction() : this(1, Math.PI, 0.0, 0.0) { }

    /// <summary>
    /// The base receives these reordered as amplitude, shift, constant, frequency, which Y reads as
    /// A, B, C and D.
    /// </summary>
    public SincFunction(double amplitude, double frequency, double shift, double constant) :
      base(_nomen, amplitude, shift, constant, frequency) { }

    public SincFunction(IReader reader) : base(reader) { }

    /// <summary>Creates a new function from the given points.</summary>
    /// <returns>A new function.</returns>
    public static SincFunction FromPoints(Point2d a, Point2d b)
    {
      // a is the peak and b the first zero, giving A = a.Y − b.Y, C = b.Y, D = π/(b.X − a.X) and B
      // = a.X·D. So u = 0 at a.X (Y = A + C = a.Y) and u = π at b.X (Y = C = b.Y). For a = (1, 3)
      // and b = (3, 1) this gives A = 2, C = 1, D = π/2 and B = π/2.
      double scalarX = a.X - b.X;
      double scalarY = a.Y - b.Y;
      double offsetX = a.X;
      double offsetY = b.Y;
      double frequency = 1.0;
      // Points with the same X give zero amplitude and frequency 1, which is a flat line at b.Y.
      if (Math.Abs(scalarX) < 1e-64)
      {
        scalarY = 0.0;
      }
      else
      {
        frequency = Math.PI / (b.X - a.X);
      }
      double shift = offsetX * frequency;
      return new SincFunction(scalarY, frequency, shift, offsetY);
    }

    /// <inheritdoc />
    public override string Notation
    {
      get
      {
        string scalarNum = Num(A, false, false) + "·";
        // An amplitude of 1 is left out of the text.
        if (Math.Abs(A - 1.0) < 1e-16)
          scalarNum = string.Empty;

        // sin(α) /x + γ

        string sinArg = "x" + Num(B, true, true);
        if (Math.Abs(D - 1.0) > 1e-16)
        {
          string rateNum = Num(D, false, false);
          // A sinArg longer than the bare "x" carries a shift term, so it is put in parentheses
          // before the rate multiplies it.
          if (sinArg.Length > 1)
          {
            sinArg = rateNum + "·(" + sinArg + ")";
          }
          else
          {
            sinArg = rateNum + "·" + sinArg;
          }
        }

        return scalarNum + "sin(" + sinArg + ")/x" + Num(C, true, true);
      }
    }

    #endregion

    #region Visuals

    /// <inheritdoc />
    public override FunctionUi Ui => new SincFunctionUi(this);

    /// <inheritdoc />
    public override Line[] Asymptotes()
    {
      // The wave decays toward C, so a horizontal segment at height C, spanning x = B − 1 to B +
      // 1, stands in for the asymptote.
      Point3d p0 = new Point3d(B - 1, C, 0);
      Point3d p1 = new Point3d(B + 1, C, 0);
      return new Line[] { new Line(p0, p1) };
    }

    #endregion

    #region Sample
    /// <inheritdoc />
    public override double Y(double x)
    {
      // Zero amplitude or a NaN frequency reduces the curve to the constant.
      if (A.Equals(0.0) || double.IsNaN(D))
        return C;

      x = (D * x) - B;

      // At u ≈ 0, sin(u)/u is replaced by its limit 1, which avoids 0/0.
      if (Math.Abs(x) < 1e-64)
        return A + C;

      return (A * (Math.Sin(x) / x)) + C;
    }

    /// <inheritdoc />
    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      // The x range covers eight units of u either side of zero; for example, D = π gives x within
      // about ±2.55. AutoCoDomain then derives the y range over that interval.
      x0 = 0.0 - 8.0 / D;
      x1 = 0.0 + 8.0 / D;
      AutoCoDomain(x0, x1, out y0, out y1, 100);
    }

    #endregion
  }

  [IoId("00000000-605B-4DD6-A8C3-10ACC8844F55")]
  internal sealed class SincDerivative : FunctionF<SincFunction>
  {
    public SincDerivative(SincFunction function) : base(new UI.Nomen("Sincʹ", "Derivative of the sinc function."), function) { }

    public SincDerivative(IReader reader):base(reader) { }

    public override double Y(double x)
    {
      // Quotient rule on A·sin(u)/u with u = D·x − B.
      double u = F.D * x - F.B;
      // z is u². At u ≈ 0 the sinc curve is at its peak, where the slope is 0, so 0 is returned
      // instead of dividing.
      double z = u * u;
      if (Math.Abs(z) < 1e-64) return 0.0;

      double y = u * Math.Cos(u) - Math.Sin(u);
      // The extra factor D is du/dx from the chain rule.
      return F.A * F.D * y / z;
    }
  }

  [IoId("00000000-eab4-4bb1-888d-a26f1ca98a3d")]
  class SincFunctionUi : FunctionUi<SincFunction>
  {
    #region Construction & UI
    public SincFunctionUi(SincFunction function) : base(function, AbstractIcon.FromName(nameof(SincFunction)))
    {
      Nomen baseNomen = new Nomen("Base", "Base vertex controlling the position of the Sinc tip.");
      Nomen unitNomen = new Nomen("Unit", "Unit vertex controlling the amplitude and frequency of the wave.");

      // Base
      double baseX = 0.0;
      double unitX = 0.0;
      // The base grip sits at the peak (u = 0, so x = B/D and y = A + C) and the unit grip at the
      // first zero (u = π), which is the inverse of FromPoints. With D ≈ 0 both grips fall at x =
      // 0.
      if (Math.Abs(function.D) > 1e-64)
      {
        baseX = function.B / function.D;
        unitX = (function.B + Math.PI) / function.D;
      }
      Point2d basePt = new Point2d(baseX, function.C + function.A);

      // Unit
      Point2d unitPt = new Point2d(unitX, function.C);

      Arguments.AddVector(0, baseNomen, basePt);
      Arguments.AddVector(1, 0, unitNomen, unitPt, GripShape.SolidDisc, GripFlourish.BoxFromParent);
    }

    public SincFunctionUi(IReader reader) : base(reader) { }

    /// <inheritdoc />
    protected override SincFunction CreateFromArguments()
    {
      VectorArgument bas = Arguments.FindVector(0);
      VectorArgument unit = Arguments.FindVector(1);
      // The function is rebuilt from the current grip locations, so dragging either grip produces
      // a new SincFunction.
      return SincFunction.FromPoints(bas.Location, unit.Location);
    }
    #endregion
  }
}
