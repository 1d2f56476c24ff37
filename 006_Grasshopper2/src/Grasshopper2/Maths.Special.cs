using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using Grasshopper2.Types.Numeric;
using MathNet.Numerics;
using Rhino.Geometry;

namespace Grasshopper2
{
  public static partial class Maths
  {
    #region special functions
    /// <summary>
    /// ln Γ(x).
    /// </summary>
    public static double GammaLn(double x) => SpecialFunctions.GammaLn(x);
    /// <summary>
    /// ln B(a, b).
    /// </summary>
    public static double BetaLn(double a, double b) => SpecialFunctions.BetaLn(a, b);
    /// <summary>
    /// The natural logarithm of the binomial coefficient n over k.
    /// </summary>
    public static double BinomialLn(int n, int k) => SpecialFunctions.BinomialLn(n, k);

    /// <summary>
    /// The Hankel function of the first kind H¹ of the given order.
    /// </summary>
    public static Complex Hankel1(double order, Complex z) => SpecialFunctions.HankelH1(order, z);
    /// <summary>
    /// The Hankel function of the second kind H² of the given order.
    /// </summary>
    public static Complex Hankel2(double order, Complex z) => SpecialFunctions.HankelH2(order, z);

    /// <summary>
    /// The Airy functions Ai and Bi of a complex argument.
    /// </summary>
    public static Complex Airy(AiryKind kind, Complex z) => kind == AiryKind.A ? SpecialFunctions.AiryAi(z) : SpecialFunctions.AiryBi(z);
    #endregion

    #region number theory
    /// <summary>
    /// n!/d! exactly, as the product (d+1)·(d+2)·…·n; one when d is not less than n. The token is
    /// checked while multiplying.
    /// </summary>
    public static BigInteger Factorial(int n, int d, CancellationToken token)
    {
      if (n < 0 || d < 0) throw new ArgumentOutOfRangeException(nameof(n), "Factorials of negative integers are not defined.");
      BigInteger product = BigInteger.One;
      for (int i = Math.Max(d, 1) + 1; i <= n; i++)
      {
        if ((i & 1023) == 0) token.ThrowIfCancellationRequested();
        product *= i;
      }
      return product;
    }

    /// <summary>
    /// All pairs (a, b) with a·b = n and 1 &lt; |a| ≤ b &lt; |n|, by increasing |a|. The first
    /// factor carries the sign of n, so primes, 1 and -1 have no pairs.
    /// </summary>
    public static IEnumerable<(int, int)> FindFactors(int n)
    {
      long m = Math.Abs((long)n);
      int sign = Math.Sign(n);
      for (long a = 2; a * a <= m; a++)
        if (m % a == 0)
          yield return ((int)(sign * a), (int)(m / a));
    }

    /// <summary>
    /// The arithmetic derivative: p' = 1 for primes, (ab)' = a'b + ab', extended to rationals
    /// by (a/b)' = (a'b − ab')/b². The result is reduced.
    /// </summary>
    public static Fraction ArithmeticDerivative(Fraction value)
    {
      var a = value.Numerator;
      var b = value.Denominator;
      var derivative = new Fraction(ArithmeticDerivative(a) * b - a * ArithmeticDerivative(b), b * b);
      return derivative.Reduce();
    }

    /// <summary>
    /// The arithmetic derivative of an integer: n' = n·Σ eᵢ/pᵢ over its prime factorisation,
    /// 0' = 1' = 0 and (−n)' = −n'.
    /// </summary>
    private static BigInteger ArithmeticDerivative(BigInteger n)
    {
      if (n.Sign < 0) return -ArithmeticDerivative(-n);
      if (n < 2) return BigInteger.Zero;

      BigInteger rest = n;
      BigInteger sum = BigInteger.Zero;
      for (BigInteger p = 2; p * p <= rest; p++)
        while (rest % p == 0)
        {
          rest /= p;
          sum += n / p;
        }
      if (rest > 1)
        sum += n / rest;
      return sum;
    }
    #endregion

    #region polynomials
    /// <summary>
    /// The roots of ax³ + bx² + cx + d, counted with multiplicity, split into the real roots
    /// (ascending) and the non-real ones. Lower degrees are solved when leading factors are zero.
    /// </summary>
    public static void CubicRoots(double a, double b, double c, double d, out double[] real, out Complex[] complex)
    {
      var roots = new List<Complex>(3);
      if (a != 0.0)
      {
        // Depressed cubic t³ + pt + q with x = t − b/3a, solved by Cardano's formula with every
        // cube root of the first term.
        double bn = b / a, cn = c / a, dn = d / a;
        double shift = bn / 3.0;
        double p = cn - bn * bn / 3.0;
        double q = 2.0 * bn * bn * bn / 27.0 - bn * cn / 3.0 + dn;
        var disc = Complex.Sqrt(q * q / 4.0 + p * p * p / 27.0);
        var u = Complex.Pow(-q / 2.0 + disc, 1.0 / 3.0);
        if (u.Magnitude < 1e-300)
          u = Complex.Pow(-q / 2.0 - disc, 1.0 / 3.0);
        var omega = new Complex(-0.5, Math.Sqrt(3.0) / 2.0);
        for (int k = 0; k < 3; k++)
        {
          Complex t = u.Magnitude < 1e-300 ? Complex.Zero : u - p / (3.0 * u);
          roots.Add(t - shift);
          u *= omega;
        }
      }
      else if (b != 0.0)
      {
        var disc = Complex.Sqrt(c * c - 4.0 * b * d);
        roots.Add((-c + disc) / (2.0 * b));
        roots.Add((-c - disc) / (2.0 * b));
      }
      else if (c != 0.0)
        roots.Add(-d / c);

      // Imaginary parts that are only rounding noise relative to the root size count as real.
      var reals = new List<double>();
      var others = new List<Complex>();
      foreach (var root in roots)
      {
        if (Math.Abs(root.Imaginary) <= 1e-9 * Math.Max(1.0, root.Magnitude))
          reals.Add(root.Real);
        else
          others.Add(root);
      }
      reals.Sort();
      real = reals.ToArray();
      complex = others.ToArray();
    }
    #endregion

    #region dynamics
    /// <summary>
    /// The values visited by the logistic map xₙ₊₁ = r·xₙ(1 − xₙ) once its transient has died
    /// out, merged into intervals wherever adjacent values lie closer than epsilon. Empty when the
    /// orbit leaves [0, 1].
    /// </summary>
    public static Interval[] Bifurcation(double r, double epsilon)
    {
      const int transient = 1000;
      const int samples = 1000;

      double x = 0.5;
      for (int i = 0; i < transient; i++)
        x = r * x * (1.0 - x);

      var values = new double[samples];
      for (int i = 0; i < samples; i++)
      {
        x = r * x * (1.0 - x);
        if (double.IsNaN(x) || x < 0.0 || x > 1.0)
          return Array.Empty<Interval>();
        values[i] = x;
      }
      Array.Sort(values);

      var intervals = new List<Interval>();
      double start = values[0], end = values[0];
      for (int i = 1; i < values.Length; i++)
      {
        if (values[i] - end < epsilon)
        {
          end = values[i];
          continue;
        }
        intervals.Add(new Interval(start, end));
        start = end = values[i];
      }
      intervals.Add(new Interval(start, end));
      return intervals.ToArray();
    }
    #endregion
  }
}
