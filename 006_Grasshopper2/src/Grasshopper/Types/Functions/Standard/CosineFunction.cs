/*
 * A cosine wave y = A·cos(D·x − B) + C, with A the amplitude, B the shift, C the constant and D
 * the frequency. FromPoints builds one from a crest and the next trough. The derivative and
 * integral are returned as shifted cosine or sine functions.
 */
using Grasshopper.Extensions;
using Grasshopper.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-C6A7-4132-9644-E667FB717885")]
  public class CosineFunction : FunctionABCD
  {
    public CosineFunction() : this(1.0, 1.0, 0.0, 0.0) { }

    /// <summary>
    /// The base takes the parameters in the order amplitude, shift, constant, frequency, which
    /// become A, B, C and D.
    /// </summary>
    public CosineFunction(double amplitude, double frequency, double shift, double constant) : base(_nomen, amplitude, shift, constant, frequency) { }

    public CosineFunction(IReader reader) : base(reader) { }

    internal static readonly Grasshopper.UI.Nomen _nomen = new Grasshopper.UI.Nomen("Cosine", "A periodic sinusoidal wave with a horizontal axis.", "Functions", "Periodic", 0);

    public static CosineFunction FromPoints(Point2d a, Point2d b)
    {
      // a is treated as the crest and b as the trough half a period later. For example, a = (0, 3)
      // and b = (2, −1) give amplitude 2, constant 1, frequency π/2 and shift 0, so y(2) =
      // 2·cos(π) + 1 = −1.
      var amplitude = 0.5 * (a.Y - b.Y);
      var constant = Maths.Mid(a.Y, b.Y);

      var frequency = 0.0;
      var shift = 0.0;

      // If the two points share x, there is no half period to measure, so the result is a flat
      // line at the midpoint height.
      if (Math.Abs(a.X - b.X) < 1e-64)
      {
        amplitude = 0;
      }
      else
      {
        // The two points are half a wavelength apart, so π spread over their x gap sets the
        // frequency.
        frequency = Constants.Pi / (b.X - a.X);
        // Chosen so that D·a.X − B = 0, which puts the crest exactly at a.X.
        shift = a.X * frequency;
      }

      return new CosineFunction(amplitude: amplitude, frequency: frequency, shift: shift, constant: constant);
    }
    public double Wavelength => Constants.Tau / D;

    public override string Notation
    {
      get
      {
        var amplitude = Num(A, false, false) + "·";
        // An amplitude of 1 is left out of the notation, and so is a frequency of 1 in the next
        // step.
        if (Math.Abs(A - 1.0) < 1e-16) amplitude = string.Empty;

        var argument = "x" + Num(B, true, true);
        if (Math.Abs(D - 1.0) > 1e-16) argument = Num(D, false, false) + "·" + argument;

        var constant = Num(C, true, true);
        return amplitude + "cos(" + argument + ")" + constant;
      }
    }

    public override FunctionUi Ui => new CosineFunctionUi(this);

    public override double Y(double x)
    {
      return A * Math.Cos(D * x - B) + C;
    }

    protected override Function EmitDerivative()
    {
      if (A.Equals(0.0)) return 0;
      // −A·D·sin(D·x − B) equals A·D·cos(D·x − (B − π/2)), so the derivative is another cosine
      // with its shift moved back by π/2. A zero amplitude returns 0 through the implicit Function
      // conversion.
      return new CosineFunction(A * D, D, B - Constants.Pi / 2, 0);
    }

    protected override Function EmitIntegral()
    {
      // With no wave, only the constant remains, and its integral comes from ConstantFunction.
      if (A.Equals(0.0)) return new ConstantFunction(C).Integral;
      // With C = 0, the antiderivative (A/D)·sin(D·x − B) is written as −(A/D)·cos(D·x − (B −
      // π/2)).
      if (C.Equals(0.0)) return new CosineFunction(-A / D, D, B - Constants.Pi / 2, 0.0);
      // With both a wave and a constant, the result is a sine function of amplitude A/D with the
      // same frequency and shift, and C passed along.
      return new SineFunction(A / D, D, B, C, 0.0);
    }

    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      // The x window is ±4·D and the y window is 1.5·A around C. For A = 1, C = 0, D = 1 this
      // gives x −4..4 and y −1.5..1.5.
      x0 = -4.0 * D;
      x1 = 4.0 * D;
      y0 = C - (1.5 * A);
      y1 = C + (1.5 * A);
    }
  }
}
