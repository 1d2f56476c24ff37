/*
 * Models A·cos(D·x − B) + C. The derivative, integral, notation and domain estimate are all
 * expressed through those four coefficients.
 */
using System;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino.Runtime;
using Rhino.Geometry;
using Grasshopper2.Extensions;
using MathNet.Numerics;
using Grasshopper2.UI.Graphing;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-C6A7-4132-9644-E667FB717885")]
public class CosineFunction : FunctionABCD
{
  internal static readonly Nomen _nomen = new("Cosine", "A periodic sinusoidal wave with a horizontal axis.", "Functions", "Periodic");

  public CosineFunction() : this(1.0, 1.0, 0.0, 0.0)
  { }

  public CosineFunction(double amplitude, double frequency, double shift, double constant) : base(_nomen, amplitude, shift, constant, frequency)
  {
  }

  public CosineFunction(IReader reader) : base(reader)
  {
  }

  /// <summary>
  /// Builds the cosine with one extreme at a and the opposite extreme at b, half a wavelength
  /// later. The local named shift becomes C and angle becomes B, so the cosine argument is 0 at a.X
  /// and π at b.X. Example: a.X=1 and b.X=3 give frequency π/2 and B=π/2. Coincident x-values give
  /// zero amplitude and zero frequency.
  /// </summary>
  public static CosineFunction FromPoints(Point2d a, Point2d b)
  {
    var amplitude = 0.5 * (a.Y - b.Y);
    var shift = Maths.Mid(a.Y, b.Y);
    
    var frequency = 0.0;

    if (Math.Abs(a.X - b.X) < 1e-64)
      amplitude = 0.0;
    else
      frequency = Math.PI / (b.X - a.X);

    var angle = a.X * frequency;

    return new CosineFunction(amplitude, frequency, angle, shift);
  }

  public double Wavelength => 2.0 * Math.PI / D;
  public override string Notation
  {
    get
    {
      var a = Num(A) + "·";
      if (Math.Abs(A - 1.0) < 1e-16)
        a = string.Empty;

      var b = "x" + Num(B, true, true);
      if (Math.Abs(D - 1.0) > 1e-16)
        b = Num(D) + "·" + b;

      var c = Num(C, true, true);

      return $"{a}cos({b}){c}";
    }
  }

  public override FunctionUi Ui => new CosineFunctionUi(this);

  public override double Y(double x) => A * Math.Cos(D * x - B) + C;

  /// <summary>
  /// The derivative of A·cos(Dx−B) is −AD·sin(Dx−B), which is rewritten as a cosine by adding π/2
  /// to B.
  /// </summary>
  protected override Function EmitDerivative()
  {
    if (A.Equals(0.0))
      return 0.0;
    return new CosineFunction(-A * D, D, B + Math.PI / 2.0, 0.0);
  }

  /// <summary>
  /// With no constant term, the integral (A/D)·sin(Dx−B) is rewritten as a cosine. Otherwise it is
  /// passed to SineFunction together with C.
  /// </summary>
  protected override Function EmitIntegral()
  {
    if (A.Equals(0.0))
      return new ConstantFunction(C).Integral;
    else if (C.Equals(0.0))
      return new CosineFunction(-A / D, D, B - Math.PI / 2.0, 0.0);
    else
      return new SineFunction(+A / D, D, B, C, 0.0);
  }

  public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
  {
    // Two wavelengths on each side of zero.
    x0 = -2.0 * Wavelength;
    x1 = +2.0 * Wavelength;
    AutoCoDomain(x0, x1, out y0, out y1, samples: 100);
  }
}
