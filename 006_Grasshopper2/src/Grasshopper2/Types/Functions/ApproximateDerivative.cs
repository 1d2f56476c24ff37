/*
 * Approximates derivatives and indefinite integrals of a Function numerically.
 * ApproximateDerivative samples the wrapped function F at points spaced by a step h around x. It
 * combines those samples with fixed integer stencils, up to the fourth derivative; differentiating
 * a fourth-order derivative wraps it again rather than raising the order. ApproximateIntegral
 * returns the integral of its function from 0 to x: positive x goes to one IndefiniteIntegral
 * sampler, negative x to a second built on the mirrored function. Both types pass pole and hole
 * queries straight through to the wrapped function.
 */
using System;

using Grasshopper2.Extensions;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace Grasshopper2.Types.Functions
{
  // true function calculus is very hard
  // approximate the derivatives using a higher-order finite difference stencil

  internal sealed class ApproximateDerivative : FunctionF<Function>
  {
    #region private static weights for difference stencils
    /// <summary>
    /// Weights for f(x+2h), f(x+h), f(x-h), f(x-2h), summed and divided by 12h. For f(x)=x² at x=1
    /// the constant and h² terms cancel, the sum is 24h, and 24h/12h gives 2.
    /// </summary>
    private static readonly int[] Wʹ = [-1, 8, -8, 1];                  // P_i = [+2h, +h, -h, -2h]
    /// <summary>
    /// Five-point second derivative weights, the middle one applied to f(x) itself; the sum is
    /// divided by 12h².
    /// </summary>
    private static readonly int[] Wʺ = [-1, 16, -30, 16, -1];           // P_i = [+2h, +h, x, -h, -2h]
    /// <summary>
    /// Third derivative weights with no centre sample; the sum is divided by 2h³.
    /// </summary>
    private static readonly int[] Wʹʺ = [1, -2, 2, -1];                 // P_i = [+2h, +h, -h, -2h]
    /// <summary>
    /// Fourth derivative weights; the sum is divided by h⁴ with no extra factor.
    /// </summary>
    private static readonly int[] Wʺʺ = [1, -4, 6, -4, 1];              // P_i = [+2h, +h, x, -h, -2h]
    #endregion

    #region constructor
    /// <summary>
    /// Flattens nested derivatives so the description reports the total order: a first derivative
    /// of a second derivative of g is described as the third order derivative of g.
    /// </summary>
    private static string Description(Function function, int order)
    {
      if (order <= 0) throw new ArgumentException("Order must be a positive integer.");

      while (function is ApproximateDerivative ad)
      {
        function = ad.F;
        order += ad.Order;
      }

      return order switch
      {
        1 => $"Derivative of {function.Nomen.Name}.",
        2 => $"Second order derivative of {function.Nomen.Name}.",
        3 => $"Third order derivative of {function.Nomen.Name}.",
        4 => $"Fourth order derivative of {function.Nomen.Name}.",
        _ => $"{order.ToEnglishOrdinal()} order derivative of {function.Nomen.Name}.",
      };
    }

    /// <summary>
    /// Description runs in the base call before the range check below, so a non-positive order is
    /// rejected there first.
    /// </summary>
    public ApproximateDerivative(Function function, int order) : base(new Nomen("Derivative", Description(function, order)), function)
    {
      if (order < 0 || order > 4) throw new ArgumentException("Order must be in the range [1,4].");
      Order = order;
    }
    #endregion

    #region function requirements
    /// <summary>
    /// Orders 1 to 3 step up to a new derivative of the same F. At order 4 there is no wider
    /// stencil, so this object becomes the function of a new first derivative, nesting one
    /// approximation inside another.
    /// </summary>
    protected override Function EmitDerivative()
    {
      if (Order < 4)
      {
        return new ApproximateDerivative(F, Order + 1);
      }
      else
      {
        return new ApproximateDerivative(this, 1);
      }
    }
    /// <summary>
    /// Undoes one differentiation step: order 1 gives back F exactly, while higher orders drop back
    /// one order on the same F.
    /// </summary>
    protected override Function EmitIntegral()
    {
      if (Order == 1)
      {
        return F;
      }
      else
      {
        return new ApproximateDerivative(F, Order - 1);
      }
    }
    #endregion

    public int Order { get; }

    /// <summary>
    /// Appends prime marks by order, so a third derivative of f reads as f followed by ʺʹ; any
    /// other order throws.
    /// </summary>
    public override string Notation
    {
      get
      {
        return Order switch
        {
          1 => $"{F.Notation}ʹ",
          2 => $"{F.Notation}ʺ",
          3 => $"{F.Notation}ʺʹ",
          4 => $"{F.Notation}ʺʺ",
          _ => throw new InvalidOperationException("Invalid order")
        };
      }
    }

    public override double Y(double x)
    {
      // The centre value is reused by the even-order stencils and also scales the step.
      double y = F.Y(x);
      // The step is the largest of 1e-5, y·1e-16 and a hundred spacings of adjacent doubles at x,
      // keeping h above rounding noise for large x. At x = 1 with y = 2 the candidates are 1e-5,
      // 2e-16 and about 2.2e-14, so h = 1e-5.
      double h = Maths.Max(1e-05, (y * 1e-16), 100.0 * x.NextEpsilon());
      // Any order outside 1 to 4 yields NaN instead of throwing.
      return Order switch
      {
        1 => FirstOrder(x, h),
        2 => SecondOrder(x, y, h),
        3 => ThirdOrder(x, h),
        4 => FourthOrder(x, y, h),
        _ => double.NaN
      };
    }

    private double FirstOrder(double x, double h)
    {
      double n2 = 2.0 * h;
      double a = Wʹ[0] * F.Y(x + n2);
      double b = Wʹ[1] * F.Y(x + h);
      double c = Wʹ[2] * F.Y(x - h);
      double d = Wʹ[3] * F.Y(x - n2);
      return (a + b + c + d) / (12.0 * h);
    }
    private double SecondOrder(double x, double y, double h)
    {
      double n2 = 2.0 * h;
      double a = Wʺ[0] * F.Y(x + n2);
      double b = Wʺ[1] * F.Y(x + h);
      double c = Wʺ[2] * y;
      double d = Wʺ[3] * F.Y(x - h);
      double e = Wʺ[4] * F.Y(x - n2);
      return (a + b + c + d + e) / (12.0 * h * h);
    }
    private double ThirdOrder(double x, double h)
    {
      double n2 = 2.0 * h;
      double a = Wʹʺ[0] * F.Y(x + n2);
      double b = Wʹʺ[1] * F.Y(x + h);
      double c = Wʹʺ[2] * F.Y(x - h);
      double d = Wʹʺ[3] * F.Y(x - n2);
      return (a + b + c + d) / (2.0 * h * h * h);
    }
    private double FourthOrder(double x, double y, double h)
    {
      double n2 = 2.0 * h;
      double a = Wʺʺ[0] * F.Y(x + n2);
      double b = Wʺʺ[1] * F.Y(x + h);
      double c = Wʺʺ[2] * y;
      double d = Wʺʺ[3] * F.Y(x - h);
      double e = Wʺʺ[4] * F.Y(x - n2);
      return (a + b + c + d + e) / (h * h * h * h);
    }

    /// <summary>
    /// Poles and holes of the derivative are taken to be those of F.
    /// </summary>
    public override Pole[] Poles(double x0, double x1) => F.Poles(x0, x1);
    public override Interval[] Holes(double x0, double x1) => F.Holes(x0, x1);
  }

  internal sealed class ApproximateIntegral : FunctionWithCaching
  {
    #region constructor
    /// <summary>
    /// Counts how many ApproximateIntegral layers wrap the innermost function to name the overall
    /// order.
    /// </summary>
    private static string Description(Function function)
    {
      int order = 1;
      while (function is ApproximateIntegral ai)
      {
        function = ai.Function;
        order++;
      }

      return order switch
      {
        1 => $"Indefinite integral of {function.Nomen.Name}.",
        2 => $"Second order Indefinite integral of {function.Nomen.Name}.",
        3 => $"Third order Indefinite integral of {function.Nomen.Name}.",
        4 => $"Fourth order Indefinite integral of {function.Nomen.Name}.",
        _ => $"{order.ToEnglishOrdinal()} order Indefinite integral of {function.Nomen.Name}.",
      };
    }
    public ApproximateIntegral(Function function, double tolerance = 0.0001) : base(new Nomen("Integral", Description(function)))
    {
      Function = function ?? throw new ArgumentNullException(nameof(function));
      // Integrates F over [0, x] for non-negative x.
      _positive = new IndefiniteIntegral(this.Function.Y, tolerance);
      // Mirrors F as -F(-t), so integrating it over [0, -x] equals the integral of F from 0 to x
      // when x is negative. Both samplers give 0 at 0, so Y joins there.
      _negative = new IndefiniteIntegral(x => -this.Function.Y(-x), tolerance);

      // Exposes the tolerance after IndefiniteIntegral has made it positive and floored it at
      // 1e-12.
      UnitTolerance = _positive.Tolerance;

    }
    #endregion

    public override Pole[] Poles(double x0, double x1) => Function.Poles(x0, x1);
    public override Interval[] Holes(double x0, double x1) => Function.Holes(x0, x1);

    public Function Function { get; }
    public double UnitTolerance { get; }

    #region function requirements
    /// <summary>
    /// Differentiating the integral returns the wrapped function exactly, with no sampling.
    /// </summary>
    protected override Function EmitDerivative()
    {
      return this.Function;
    }
    #endregion

    private readonly IndefiniteIntegral _positive;
    private readonly IndefiniteIntegral _negative;

    /// <summary>
    /// Both branches yield the signed integral from 0, so Y(0) is 0, and for an even function Y(-x)
    /// equals -Y(x).
    /// </summary>
    public override double Y(double x)
    {
      if (x >= 0.0)
      {
        return _positive.IntegralAt(x);
      }
      else
      {
        return _negative.IntegralAt(-x);
      }
    }
  }
}
