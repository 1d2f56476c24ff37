/*
 * Defines a function that returns the same value for every x, persisted as a single number. It
 * also defines a MathNet interpolation that behaves the same way. The derivative, integral and
 * polynomial coefficient all follow directly from Constant.
 */
using System;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino.Runtime;
using Grasshopper2.Extensions;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using Rhino.Geometry;
using Grasshopper2.UI.Graphing;
using MathNet.Numerics.RootFinding;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-B965-4EEC-BBC5-B4E9575ED168")] 
public class ConstantFunction : Function, IPolynomial
{
  public ConstantFunction() : this(0.0) 
  { }

  public ConstantFunction(double constant)
  {
    Constant = constant;
  }

  public override void Store(IWriter writer)
  {
    writer.Number64("C", Constant);
  }
  public ConstantFunction(IReader reader)
  {
    Constant = reader.Number64("C");
  }

  public override FunctionUi Ui => new ConstantFunctionUi(this);
  public override Nomen Nomen => _nomen;
  static readonly Nomen _nomen = new Nomen("Constant", "A constant value.", "Functions", "Polynomial");

  public override string Notation => Num(Constant);
  /// <summary>
  /// The x-range is a fixed unit window on either side of zero, and the y-range collapses to the
  /// constant itself.
  /// </summary>
  public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
  {
    x0 = -1; x1 = 1;
    y0 = Constant; y1 = Constant;
  }

  public double Constant { get; }

  public override double Y(double x) => Constant;

  public override double Integrate(double x0, double x1) => Constant * (x1 - x0);

  public override Function Derivative => _zero;
  /// <summary>
  /// A zero constant integrates to the shared zero function; any other value becomes a
  /// LinearFunction built from the constant.
  /// </summary>
  public override Function Integral
  {
    get
    {
      if (Constant.Equals(0))
        return _zero;
      return new LinearFunction(Constant, 0);
    }
  }
  static readonly ConstantFunction _zero = new ConstantFunction(0);

  /// <summary>
  /// Degree zero: the constant is the only coefficient.
  /// </summary>
  double[] IPolynomial.Coefficients => new[] { Constant };
}

class ConstantInterpolation : IInterpolation
{
  private readonly double _value;

  public ConstantInterpolation(double value)
  {
    _value = value;
  }

  public double Interpolate(double t) => _value;
  public double Differentiate(double t) => 0.0;
  public double Differentiate2(double t) => 0.0;
  /// <summary>
  /// This is the antiderivative measured from zero, so a value of 2 at t=3 gives 6.
  /// </summary>
  public double Integrate(double t) => t * _value;
  public double Integrate(double a, double b) => _value * (b - a);
  public bool SupportsDifferentiation => true;
  public bool SupportsIntegration => true;
}
