/*
 * Abstract base for real functions of one variable: subclasses supply Y, Derivative, Integral and
 * notation, and this class adds operator algebra, batch evaluation and range estimates. The +, -
 * and * operators run a fixed chain of simplifiers that fold constants, merge polynomial
 * coefficients or absorb a line into a sine. They build an AdditionFunction, SubtractionFunction
 * or MultiplicationFunction node only when no simplifier applies. YYYY evaluates arrays through a
 * nested parallel evaluator, and the analysis helpers derive x and y ranges by sampling Y.
 */
using System;
using System.Numerics;
using System.Threading;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;

namespace Grasshopper2.Types.Functions
{
  public abstract class Function : IStorable
  {
    public abstract Nomen Nomen { get; }

    public abstract string Notation { get; }
    protected const string X = "x";
    protected const string Dot = "·";
    protected const string Prime = "ʹ";
    protected const string Square = "²";

    #region evaluation
    public abstract double Y(double x);
    #endregion

    #region operators
    public static implicit operator Function(double constant) => new ConstantFunction(constant);
    public static implicit operator Function(int constant) => new ConstantFunction(constant);
    public static implicit operator Function(BigInteger constant) => new ConstantFunction((double) constant);

    /// <summary>
    /// True for a ConstantFunction, a ScalarFunction (value A) or a LinearFunction whose A is
    /// exactly 0 (value B); any other type reports false with constant set to 0.
    /// </summary>
    private static bool IsConstant(Function f, out double constant)
    {
      if (f is ConstantFunction c)
      {
        constant = c.Constant;
        return true;
      }

      if (f is ScalarFunction s)
      {
        constant = s.A;
        return true;
      }

      if (f is LinearFunction l)
      {
        if (l.A.Equals(0))
        {
          constant = l.B;
          return true;
        }
      }

      constant = 0;
      return false;
    }

    /// <summary>
    /// The first non-null simplifier wins, and steps that inspect only one argument order are run
    /// both ways. Example: 3 + LinearFunction(2, 1) gives LinearFunction(2, 4).
    /// </summary>
    public static Function operator +(Function a, Function b)
    {
      Function f = ConstantAddition(a, b);
      if (f != null) return f;

      f = ConstantAddition(b, a);
      if (f != null) return f;

      f = PolynomialAddition(a, b, 1);
      if (f != null) return f;

      f = LinearAddition(a, b);
      if (f != null) return f;

      f = LinearAddition(b, a);
      if (f != null) return f;

      return new AdditionFunction(a, b);
    }

    /// <summary>
    /// Adds coefficients index by index into an array as long as the longer input, so [1, 2] and
    /// [3, 4, 5] give [4, 6, 5], or [-2, -2, -5] with sign -1. Non-polynomial or empty operands
    /// return null.
    /// </summary>
    private static Function PolynomialAddition(Function a, Function b, double sign)
    {
      IPolynomial pol = a as IPolynomial;
      if (pol != null)
      {
        IPolynomial pol2 = b as IPolynomial;
        if (pol2 != null)
        {
          double[] factors = pol.Coefficients;
          double[] factors2 = pol2.Coefficients;

          if (factors.Length == 0  || factors2.Length == 0) 
            return null;

          double[] res = new double[Math.Max(factors.Length, factors2.Length)];
          for (int p = 0; p < factors.Length; p++)
            res[p] += factors[p];
          for (int p = 0; p < factors2.Length; p++)
            res[p] += sign * factors2[p];

          return PolynomialFunction.FromFactors(res);
        }
      }

      return null;
    }

    /// <summary>
    /// Shifts b's constant offset by a, and returns null when a is not constant or b's type is not
    /// listed. Adding 0 returns b itself.
    /// </summary>
    private static Function ConstantAddition(Function a, Function b)
    {
      if (IsConstant(a, out double c))
      {
        if (c.Equals(0))
          return b;

        if (IsConstant(b, out double d))
          return new ScalarFunction(c + d);

        if (b is LinearFunction lb)
          return new LinearFunction(lb.A, lb.B + c);

        if (b is ParabolaFunction paraB)
          return new ParabolaFunction(paraB.A, paraB.B, paraB.C + c);

        if (b is PolynomialFunction polyB)
        {
          double[] factors = polyB.Factors;
          factors[0] += c;
          return new PolynomialFunction(factors);
        }

        if (b is CosineFunction cosB)
          return new CosineFunction(cosB.A, cosB.D, cosB.B, cosB.C + c);

        if (b is SineFunction sinB)
          return new SineFunction(sinB.A, sinB.D, sinB.B, sinB.E, sinB.C + c);
      }

      return null;
    }

    /// <summary>
    /// The line's A is added to the sine's E, and its B to the sine's C.
    /// </summary>
    private static Function LinearAddition(Function a, Function b)
    {
      if (a is LinearFunction linA)
      {
        if (b is SineFunction sineB)
          return new SineFunction(sineB.A, sineB.D, sineB.B, sineB.E + linA.A, sineB.C + linA.B);
      }

      return null;
    }

    /// <summary>
    /// Subtraction is not symmetric, so each step runs once in a, b order and only a constant right
    /// operand is folded.
    /// </summary>
    public static Function operator -(Function a, Function b)
    {
      Function f = ConstantSubtraction(a, b);
      if (f != null)
        return f;

      f = PolynomialAddition(a, b, -1);
      if (f != null)
        return f;

      f = LinearSubtraction(a, b);
      if (f != null)
        return f;

      return new SubtractionFunction(a, b);
    }

    /// <summary>
    /// Example: LinearFunction(2, 5) - 3 gives LinearFunction(2, 2). Subtracting 0 returns a
    /// itself.
    /// </summary>
    private static Function ConstantSubtraction(Function a, Function b)
    {
      if (IsConstant(b, out double constant))
      {
        if (constant.Equals(0))
          return a;

        if (IsConstant(a, out double c))
          return new ScalarFunction(c - constant);

        if (a is LinearFunction la)
          return new LinearFunction(la.A, la.B - constant);

        if (a is ParabolaFunction paraB)
          return new ParabolaFunction(paraB.A, paraB.B, paraB.C - constant);

        if (a is PolynomialFunction polyA)
        {
          double[] factors = polyA.Factors;
          factors[0] -= constant;
          return new PolynomialFunction(factors);
        }

        if (a is CosineFunction cosA)
          return new CosineFunction(cosA.A, cosA.D, cosA.B, cosA.C - constant);

        if (a is SineFunction sinA)
          return new SineFunction(sinA.A, sinA.D, sinA.B, sinA.E, sinA.C - constant);
      }

      return null;
    }

    /// <summary>
    /// Line minus sine negates the sine's A and sets E and C to the line's A and B minus them. Sine
    /// minus line subtracts the line's A and B from E and C.
    /// </summary>
    private static Function LinearSubtraction(Function a, Function b)
    {
      if (a is LinearFunction linA)
      {
        if (b is SineFunction sineB)
          return new SineFunction(-sineB.A, sineB.D, sineB.B, linA.A - sineB.E, linA.B - sineB.C);
      }

      if (a is SineFunction sineB2)
      {
        if (b is LinearFunction linB)
          return new SineFunction(sineB2.A, sineB2.D, sineB2.B, sineB2.E - linB.A, sineB2.C - linB.B);
      }

      return null;
    }

    public static Function operator *(Function a, Function b)
    {
      Function f = ConstantMultiplication(a, b);
      if (f != null) return f;

      f = ConstantMultiplication(b, a);
      if (f != null) return f;

      f = PolynomialMultiplication(a, b);
      if (f != null) return f;

      return new MultiplicationFunction(a, b);
    }

    /// <summary>
    /// A constant of exactly 0 yields a ConstantFunction 0 whatever b is, and exactly 1 returns b
    /// itself. Two constants multiply into a ConstantFunction through the implicit conversion.
    /// </summary>
    private static Function ConstantMultiplication(Function a, Function b)
    {
      if (IsConstant(a, out double constantA))
      {
        if (constantA.Equals(0))
          return constantA;

        if (constantA.Equals(1))
          return b;

        if (IsConstant(b, out double c))
          return constantA * c;

        if (b is LinearFunction linB)
          return new LinearFunction(linB.A * constantA, linB.B * constantA);

        if (b is ParabolaFunction paraB)
          return new ParabolaFunction(paraB.A * constantA, paraB.B, paraB.C * constantA);

        if (b is PolynomialFunction polyB)
          return new PolynomialFunction(polyB.Factors.Convert(p => p * constantA));

        if (b is CosineFunction cosB)
          return new CosineFunction(cosB.A * constantA, cosB.D, cosB.B, cosB.C * constantA);

        if (b is SineFunction sinB)
          return new SineFunction(sinB.A * constantA, sinB.D, sinB.B, sinB.E * constantA, sinB.C * constantA);
      }

      return null;
    }

    /// <summary>
    /// Multiplies two polynomial operands by convolving their coefficient arrays; returns null if
    /// either is not IPolynomial or has no coefficients.
    /// </summary>
    private static Function PolynomialMultiplication(Function a, Function b)
    {
      IPolynomial pol = a as IPolynomial;
      if (pol != null)
      {
        IPolynomial pol2 = b as IPolynomial;
        if (pol2 != null)
        {
          double[] factors = pol.Coefficients;
          double[] factors2 = pol2.Coefficients;

          if (factors.Length == 0 || factors2.Length == 0)
            return null;

          double[] res = PolynomialFunction.Convolve(factors, factors2);
          return PolynomialFunction.FromFactors(res);
        }
      }

      return null;
    }

    /// <summary>
    /// Division is never simplified, even when both operands are constants.
    /// </summary>
    public static Function operator /(Function a, Function b)
    {
      return new DivisionFunction(a, b);
    }
    #endregion
    

    /// <summary>
    /// Formats numbers for notation with fewer decimals as the magnitude grows: up to 8 below
    /// 0.001, 4 up to 10, 2 up to 100, 1 up to a million, none above that. With prependSign the
    /// sign becomes a spaced joiner, so -2.5 gives " - 2.5" and 1234.56 gives " + 1234.6".
    /// </summary>
    protected static string Num(double value, bool omitZero = false, bool prependSign = false)
    {
      if (double.IsNaN(value)) return "NaN";
      if (double.IsPositiveInfinity(value)) return prependSign ? " + " + "∞" : "∞";
      if (double.IsNegativeInfinity(value)) return prependSign ? " - " + "∞" : "-" + "∞";

      string sign = string.Empty;

      if (prependSign) sign = value < 0 ? " - " : " + ";
      else if (value < 0) sign = "-";

      value = Math.Abs(value);

      // Magnitudes below 1e-8 count as zero, and omitZero turns that zero into an empty string.
      if (value < 0.00000001)
      {
        if (omitZero) return string.Empty;
        return prependSign ? " + 0.0" : "0.0";
      }

      // Interpolation uses the current culture, so the decimal separator can vary.
      if (value < 0.001)
        return $"{sign}{value:0.########}";
      
      if (value <= 10)
        return $"{sign}{value:0.####}";
      
      if (value <= 100)
        return $"{sign}{value:0.##}";
      
      if (value <= 1000000)
        return $"{sign}{value:0.#}";
      
      return $"{sign}{value:0}";
    }

    #region UI
    public virtual FunctionUi Ui => null;
    #endregion

    private class MultiThreadedEvaluator : ParallelProcess<double, double>
    {
      private readonly Function _function;

      public MultiThreadedEvaluator(Function function)
      {
        _function = function ?? throw new ArgumentNullException(nameof(function));
      }

      /// <summary>
      /// An exception from Y becomes NaN for that x alone, so one failing input does not abort the
      /// batch.
      /// </summary>
      protected override double Process(double x, CancellationToken token)
      {
        try
        {
          return _function.Y(x);
        }
        catch
        {
          return double.NaN;
        }
      }
    }

    public abstract Function Derivative { get; }
    public abstract Function Integral { get; }

    /// <summary>
    /// An empty input returns a new empty array without creating an evaluator.
    /// </summary>
    public double[] YYYY(double[] x)
    {
      if (x.Length == 0)
        return new double[0];

      var multi = new MultiThreadedEvaluator(this);
      return multi.Perform(x);
    }

    #region function analysis
    /// <summary>
    /// Computed as Integral(x1) - Integral(x0), so reversed bounds negate the result. Equal bounds
    /// return 0 before Integral is requested.
    /// </summary>
    public virtual double Integrate(double x0, double x1)
    {
      if (x0.Equals(x1))
        return 0;

      Function integral = Integral;
      double a = integral.Y(x0);
      double b = integral.Y(x1);
      return b - a;
    }

    /// <summary>
    /// These analysis defaults return null, not an empty array, unless a subclass overrides them.
    /// </summary>
    public virtual Line[] Asymptotes()
    {
      return null;
    }

    public virtual Pole[] Poles(double x0, double x1)
    {
      return null;
    }

    public virtual Interval[] Holes(double x0, double x1)
    {
      return null;
    }

    /// <summary>
    /// x is fixed to [-5, 5] and sampled at the 11 points -5, -4, ..., 5, with NaN, infinite or
    /// throwing samples counted as 0. The y range is then padded by half its height, and by at
    /// least 0.5 on each side: samples spanning [0, 4] give [-2, 6], and a constant 3 gives [2.5,
    /// 3.5].
    /// </summary>
    public virtual void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      x0 = -5;
      x1 = 5;

      y0 = double.MaxValue;
      y1 = double.MinValue;

      for (int i = 0; i <= 10; i++)
      {
        double x = x0 + 0.1 * i * (x1 - x0);
        double y;
        try
        {
          y = Y(x);
          if (double.IsNaN(y) || double.IsInfinity(y))
            y = 0;
        }
        catch
        {
          y = 0;
        }

        y0 = Math.Min(y0, y);
        y1 = Math.Max(y1, y);
      }

      double spread = 0.5 * Math.Max(y1 - y0, 1);

      y0 -= spread;
      y1 += spread;
    }

    /// <summary>
    /// Takes the sampled min and max of Y between x0 and x1. NaN samples are skipped, but
    /// exceptions from Y reach the caller.
    /// </summary>
    protected void AutoCoDomain(double x0, double x1, out double y0, out double y1, int samples = 100)
    {
      y0 = double.PositiveInfinity;
      y1 = double.NegativeInfinity;
      foreach (double x in x0.EnumerateTo(x1, samples))
      {
        double y = Y(x);
        if (double.IsNaN(y))
          continue;

        y0 = Math.Min(y0, y);
        y1 = Math.Max(y1, y);
      }

      // An infinite end, or having no finite samples, falls back to -1 or +1, which is why the
      // pair is sorted: a finite minimum of 5 with a +∞ maximum becomes [1, 5].
      if (double.IsInfinity(y0)) y0 = -1;
      if (double.IsInfinity(y1)) y1 = +1;

      Maths.Sort(ref y0, ref y1);
    }

    /// <summary>
    /// Returns the smallest finite limit, ignoring NaN and infinities, or -1 if none is finite;
    /// (-5, NaN, -2) gives -5.
    /// </summary>
    public static double AutoMinDomain(params double[] lowerLimits)
    {
      double min = double.PositiveInfinity;
      foreach (double lower in lowerLimits)
      {
        if (double.IsNaN(lower) || double.IsInfinity(lower)) 
          continue;

        min = Math.Min(min, lower);
      }

      return double.IsPositiveInfinity(min) ? -1 : min;
    }

    /// <summary>
    /// Returns the largest finite limit, or 1 if none is finite.
    /// </summary>
    public static double AutoMaxDomain(params double[] upperLimits)
    {
      double max = double.NegativeInfinity;
      foreach (double upper in upperLimits)
      {
        if (double.IsNaN(upper) || double.IsInfinity(upper)) 
          continue;

        max = Math.Max(max, upper);
      }

      return double.IsNegativeInfinity(max) ? 1 : max;
    }
    #endregion

    #region serialization
    /// <summary>
    /// This level has nothing to read or write; subclasses chain their constructors and Store
    /// through these.
    /// </summary>
    protected Function()
    { }

    protected Function(IReader reader)
    { }

    public virtual void Store(IWriter writer)
    { }
    #endregion
  }
}
