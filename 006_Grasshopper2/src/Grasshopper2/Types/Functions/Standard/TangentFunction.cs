/*
 * Evaluates a scaled and shifted tangent, A·tan(D·x − B) + C, and picks a viewing domain around
 * one of its roots.
 */
using Grasshopper2.UI;
using GrasshopperIO;
using System;
using IReader = GrasshopperIO.IReader;
using IWriter = GrasshopperIO.IWriter;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-AC00-48F9-82E8-65E5E58AAEFB")]
public class TangentFunction : FunctionABCD
{
  internal static readonly Nomen _nomen = (Nomen)"Functions.Periodic.Tangent//A periodic S-shaped sequence.";

  /// <summary>
  /// The base receives amplitude, shift, constant and frequency in that order, so A is the
  /// amplitude, B the shift, C the constant and D the frequency, which is how Y reads them.
  /// </summary>
  public TangentFunction(double amplitude, double frequency, double shift, double constant)
    : base(_nomen, amplitude, shift, constant, frequency)
  {
  }

  public TangentFunction(IReader reader)
    : base(reader)
  {
  }

  public override double Y(double x) => A * Math.Tan(D * x - B) + C;

  public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
  {
    // π/|D| is the spacing between successive poles of tan(D·x − B). A zero D makes it infinite
    // and a very large D makes it tiny, and both fall back to the base estimate.
    var halfPeriod = Math.Abs(Math.PI / D);
    if (double.IsNaN(halfPeriod) || double.IsInfinity(halfPeriod) || halfPeriod < 1e-12)
    {
      base.DomainEstimate(out x0, out x1, out y0, out y1);
      return;
    }

    // Center the domain at the tangent root x = B/D and span two
    // half-periods on either side.
    var firstRoot = B / D;
    // Example: D = 1 and B = 0 give x from −2π to 2π around the root at 0, where y equals C.
    x0 = firstRoot - 2 * halfPeriod;
    x1 = firstRoot + 2 * halfPeriod;

    AutoCoDomain(x0, x1, out y0, out y1);
  }
}
