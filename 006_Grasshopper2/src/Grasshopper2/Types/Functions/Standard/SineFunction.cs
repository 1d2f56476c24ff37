/*
 * Models an inclined sine wave A·sin(D·x − B) + E·x + C, with its derivative, integral, text
 * notation and a three-grip canvas editor. The UI class puts one grip at the wave's origin on the
 * inclined axis, one a full period later on the axis, and one at a distance A above the origin.
 * CreateFromArguments passes these locations to FromPoints, which inverts that placement.
 * DrawGripFlourishes draws crest and trough guide lines parallel to the axis from the same
 * parameters.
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
  /// <summary>Equation for the sine function f(x) = A·sin(D·x − B) + E·x + C.</summary>
  [IoId("00000000-AD5E-4185-9747-C54F90B77343")]
  public class SineFunction : FunctionABCDE
  {
    #region Construct & Evaluate
    internal static readonly UI.Nomen _nomen = new UI.Nomen("Sine", "A periodic sinusoidal wave with an inclined axis.", "Functions", "Periodic");

    /// <summary>
    /// Unit amplitude and frequency with no shift, slope or constant give plain sin(x).
    /// </summary>
    public SineFunction() : this(1.0, 1.0, 0.0, 0.0, 0.0) { }

    /// <summary>
    /// The base receives these reordered as amplitude, shift, constant, frequency, slope, which Y
    /// reads as A, B, C, D and E.
    /// </summary>
    public SineFunction(double amplitude, double frequency, double shift, double slope, double constant) :
      base(_nomen, amplitude, shift, constant, frequency, slope) { }

    public SineFunction(IReader reader) : base(reader) { }

    /// <summary>Creates a new function from the given points.</summary>
    /// <returns>A new function.</returns>
    public static SineFunction FromPoints(Point2d a, Point2d b, Point2d c)
    {
      // a lies on the axis, b one period later and c at the crest above a. So A = c.Y − a.Y, E is
      // the slope from a to b, and C puts the axis through a. D = 2π/(b.X − a.X), and B = a.X·D
      // makes the phase zero at a.X. For a = (0, 0), b = (4, 2) and c = (0, 3): A = 3, E = 0.5, C
      // = 0, D = π/2, B = 0, and Y(1) = 3.5.
      double scalarY = c.Y - a.Y;
      double slope = (b.Y - a.Y) / (b.X - a.X);
      double offsetY = a.Y - ((a.X) * slope);
      double frequency = 0.0;
      // When a and b share an X, amplitude and frequency both become 0.
      if (Math.Abs(a.X - b.X) < 1e-64)
      {
        scalarY = 0.0;
      }
      else
      {
        frequency = (2.0 * Math.PI) / (b.X - a.X);
      }

      double shift = a.X * frequency;
      return new SineFunction(scalarY, frequency, shift, slope, offsetY);
    }

    /// <summary>Gets the fundamental wavelength of this sine wave.</summary>
    public double Wavelength => ((2.0 * Math.PI) / D);

    /// <inheritdoc />
    public override string Notation
    {
      get
      {
        string scalarNum = Num(A, false, false) + "·";
        if (Math.Abs(A - 1.0) < 1e-16)
          scalarNum = string.Empty;

        // F(x) = α·sin(β·x + γ) + δ·x + ε,

        string sinArg = "x" + Num(B, true, true);
        // A rate other than 1 is written in front of the argument.
        if (Math.Abs(D - 1.0) > 1e-16)
          sinArg = Types.Numeric.NumberFormat.Intent.Format(D) + "·" + sinArg;

        string rampNum = string.Empty;
        // The slope and constant terms appear only when they are nonzero.
        if (!E.Equals(0.0))
          rampNum = Num(E, false, true) + "x";

        if (!C.Equals(0.0))
          rampNum += Num(C, false, true);

        return scalarNum + "sin(" + sinArg + ")" + rampNum;
      }
    }

    #endregion

    #region Visuals

    /// <inheritdoc />
    public override FunctionUi Ui => new SineFunctionUi(this);

    #endregion

    #region Differential & Integral
    /// <inheritdoc />
    public override double Y(double x) => A * Math.Sin(D * x - B) + E * x + C;

    /// <inheritdoc />
    protected override Function EmitDerivative()
    {
      // Zero amplitude leaves only the slope E. Otherwise A·D·cos(D·x − B) is rewritten as a sine
      // with shift B − π/2, since cos θ = sin(θ + π/2), and the old slope becomes the new
      // constant.
      if (A.Equals(0.0))
        return new ConstantFunction(E);

      // B − π/2

      return new SineFunction(A * D, D, B - 0.5 * Math.PI, 0.0, E);
    }

    /// <inheritdoc />
    protected override Function EmitIntegral()
    {
      // Zero amplitude reduces the wave to a constant or a line, which those types integrate.
      if (A.Equals(0.0))
      {
        if (E.Equals(0.0))
          return new ConstantFunction(C).Integral;
        else
          return new LinearFunction(E, C).Integral;
      }

      // F(x) = α·sin(β·x + γ) + δ·x + ε,
      // F(x) = -α/β·cos(β·x + γ) + δ/2·x^2 + ε·x + ζ

      CosineFunction c = new CosineFunction(-A / D, D, B, 0.0);

      // The x² and x terms are added only when E or C is nonzero.
      if (E.Equals(0.0))
      {
        if (C.Equals(0.0))
        {
          return c;
        }
        else
        {
          return c + new ConstantFunction(C).Integral;
        }
      }

      // Coefficients run upward from x⁰, giving 0 + C·x + (E/2)·x², the antiderivative of E·x + C.
      PolynomialFunction p = new PolynomialFunction(new double[] { 0.0, C, E/2.0 });
      return c + p;
    }
    #endregion

    #region Others
    /// <inheritdoc />
    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      // The x range spans two wavelengths each side of zero; for example, D = 1 gives ±4π.
      x0 = 0 - 2.0 * Wavelength; x1 = 0 + 2.0 * Wavelength;
      AutoCoDomain(x0, x1, out y0, out y1, 100);
    }
    #endregion
  }

  [IoId("00000000-ab3f-4b0d-bca8-e32866cd5a9d")]
  class SineFunctionUi : FunctionUi<SineFunction>
  {
    #region Construction & UI
    public SineFunctionUi(SineFunction function) : base(function, AbstractIcon.FromName(nameof(SineFunction)))
    {
      Nomen rootNomen = new Nomen("Base", "Base vertex controlling the origin of the sine wave.");
      Nomen inclineNomen = new Nomen("Incline", "Unit vertex controlling the incline and frequency of the sine wave.");
      Nomen amplitudeNomen = new Nomen("Amplitude", "Vertex controlling the amplitude of the sine wave.");

      // Base

      double rootX = 0.0;
      double inclineX = 0.0;
      // The root sits at phase zero (x = B/D) and the incline grip one period later, both on the
      // axis E·x + C. With D ≈ 0 both fall at x = 0. The amplitude grip sits a distance A above
      // the root, matching A = c.Y − a.Y in FromPoints.
      if (Math.Abs(function.D) > 1e-64)
      {
        rootX = function.B / function.D;
        inclineX = (function.B + 2.0 * Math.PI) / function.D;
      }
      Point2d rootPt = new Point2d(rootX, (function.E * rootX) + function.C);

      // Incline

      Point2d unitPt = new Point2d(inclineX, (function.E * inclineX) + function.C);

      // Amplitude

      Point2d ampPt = new Point2d(rootX, rootPt.Y + function.A);

      Arguments.AddVector(0, rootNomen, rootPt);
      Arguments.AddVector(1, 0, inclineNomen, unitPt, GripShape.OpenArrow, GripFlourish.LineFromParent);
      // The amplitude grip can only move vertically, so dragging it changes only its height.
      Arguments.AddVector(2, 0, amplitudeNomen, ampPt, GripShape.SolidDisc, GripFlourish.LineFromParent).Motion = GripMotion.Vertical;
    }

    public SineFunctionUi(IReader reader) : base(reader)
    {
      // Vertical motion is set again after reading, which keeps the amplitude grip vertical in a
      // loaded editor; a missing vector is skipped.
      VectorArgument amp = Arguments.FindVector(2);
      if (amp != null)
        amp.Motion = GripMotion.Vertical;
    }

    /// <inheritdoc />
    protected override SineFunction CreateFromArguments()
    {
      VectorArgument root = Arguments.FindVector(0);
      VectorArgument cycle = Arguments.FindVector(1);
      VectorArgument amplitude = Arguments.FindVector(2);
      // Grips 0, 1 and 2 map to the a, b and c parameters of FromPoints.
      return SineFunction.FromPoints(root.Location, cycle.Location, amplitude.Location);
    }
    #endregion

    #region Flourish
    public override void DrawGripFlourishes(FunctionGraphics graphics)
    {
      base.DrawGripFlourishes(graphics);

      // DRAW THE AMPLITUDE SPINE

      SineFunction sine = Func;
      var amplitudePoint = Arguments.FindVector(2).Location;
      var p0 = amplitudePoint;
      var p1 = amplitudePoint;
      // Offsetting by one wavelength in x and by wavelength·E in y keeps the guide parallel to the
      // axis and through the amplitude grip, so it runs along the crests.
      p0.X -= sine.Wavelength;
      p1.X += sine.Wavelength;
      p0.Y -= (sine.Wavelength * sine.E);
      p1.Y += (sine.Wavelength * sine.E);
      global::Eto.Drawing.Color tint = TintFor(graphics.Background);
      graphics.DrawInfiniteLine(p0, p1, tint);

      // DRAW THE AMPLITUDE M SPINE

      p0.Y -= 2.0 * sine.A;
      p1.Y -= 2.0 * sine.A;
      graphics.DrawInfiniteLine(p0, p1, tint);
    }
    #endregion
  }
}
