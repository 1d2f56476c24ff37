using System;
using System.Numerics;
using System.Threading;
using MathNet.Numerics;

namespace Grasshopper2
{
  public static partial class Maths
  {
    #region trigonometry
    public static double Sin(this double x) => Math.Sin(x);
    public static double Cos(this double x) => Math.Cos(x);
    public static double Tan(this double x) => Math.Tan(x);
    public static double Sec(this double x) => 1.0 / Math.Cos(x);
    public static double Csc(this double x) => 1.0 / Math.Sin(x);
    public static double Cot(this double x) => 1.0 / Math.Tan(x);
    public static double Asin(this double x) => Math.Asin(x);
    public static double Acos(this double x) => Math.Acos(x);
    public static double Atan(this double x) => Math.Atan(x);
    public static double Asec(this double x) => Math.Acos(1.0 / x);
    public static double Acsc(this double x) => Math.Asin(1.0 / x);
    /// <summary>
    /// The inverse cotangent, from 0 to π.
    /// </summary>
    public static double Acot(this double x) => HalfPi - Math.Atan(x);

    public static Complex Sin(this Complex z) => Complex.Sin(z);
    public static Complex Cos(this Complex z) => Complex.Cos(z);
    public static Complex Tan(this Complex z) => Complex.Tan(z);
    public static Complex Sec(this Complex z) => Complex.One / Complex.Cos(z);
    public static Complex Csc(this Complex z) => Complex.One / Complex.Sin(z);
    public static Complex Cot(this Complex z) => Complex.One / Complex.Tan(z);
    public static Complex Asin(this Complex z) => Complex.Asin(z);
    public static Complex Acos(this Complex z) => Complex.Acos(z);
    public static Complex Atan(this Complex z) => Complex.Atan(z);
    public static Complex Asec(this Complex z) => Complex.Acos(Complex.One / z);
    public static Complex Acsc(this Complex z) => Complex.Asin(Complex.One / z);
    public static Complex Acot(this Complex z) => Complex.Atan(Complex.One / z);

    public static double Sinh(this double x) => Math.Sinh(x);
    public static double Cosh(this double x) => Math.Cosh(x);
    public static double Tanh(this double x) => Math.Tanh(x);
    public static double Sech(this double x) => 1.0 / Math.Cosh(x);
    public static double Csch(this double x) => 1.0 / Math.Sinh(x);
    public static double Coth(this double x) => 1.0 / Math.Tanh(x);
    public static double Asinh(this double x) => Math.Asinh(x);
    public static double Acosh(this double x) => Math.Acosh(x);
    public static double Atanh(this double x) => Math.Atanh(x);
    public static double Asech(this double x) => Math.Acosh(1.0 / x);
    public static double Acsch(this double x) => Math.Asinh(1.0 / x);
    public static double Acoth(this double x) => Math.Atanh(1.0 / x);

    /// <summary>
    /// sin(πx)/(πx) when normalised, otherwise sin(x)/x; 1 at zero.
    /// </summary>
    public static double Sinc(this double x, bool normalised = true)
    {
      if (normalised) x *= Math.PI;
      if (x == 0.0) return 1.0;
      return Math.Sin(x) / x;
    }
    #endregion

    #region roots
    public static double Sqrt(int x) => Math.Sqrt(x);
    public static double Sqrt(double x) => Math.Sqrt(x);
    public static Complex Sqrt(Complex z) => Complex.Sqrt(z);
    /// <summary>
    /// The real cube root, negative for negative values.
    /// </summary>
    public static double Cbrt(int x) => Math.Cbrt(x);
    public static double Cbrt(double x) => Math.Cbrt(x);
    /// <summary>
    /// The principal complex cube root.
    /// </summary>
    public static Complex Cbrt(Complex z) => z == Complex.Zero ? Complex.Zero : Complex.Pow(z, 1.0 / 3.0);
    #endregion

    #region special functions
    public static double Gamma(double x) => SpecialFunctions.Gamma(x);
    public static double DiGamma(double x) => SpecialFunctions.DiGamma(x);
    public static double Beta(double a, double b) => SpecialFunctions.Beta(a, b);
    public static double Erf(double x) => SpecialFunctions.Erf(x);

    /// <summary>
    /// Bessel functions of the first kind of order zero, one or two.
    /// </summary>
    public enum BesselKind
    {
      FirstKindOrderZero,
      FirstKindOrderOne,
      FirstKindOrderTwo
    }

    public static double Bessel(BesselKind kind, double x)
    {
      switch (kind)
      {
        case BesselKind.FirstKindOrderZero: return SpecialFunctions.BesselJ(0, x);
        case BesselKind.FirstKindOrderOne: return SpecialFunctions.BesselJ(1, x);
        case BesselKind.FirstKindOrderTwo: return SpecialFunctions.BesselJ(2, x);
        default: throw new ArgumentOutOfRangeException(nameof(kind));
      }
    }

    /// <summary>
    /// The Airy functions Ai and Bi.
    /// </summary>
    public enum AiryKind
    {
      A,
      B
    }

    public static double Airy(AiryKind kind, double x) => kind == AiryKind.A ? SpecialFunctions.AiryAi(x) : SpecialFunctions.AiryBi(x);

    /// <summary>
    /// Sum of a truncated Fourier expansion of a waveform with Laplace eigenvalue lambda on the
    /// upper half plane: Σ √y K_iR(2πny) e^(2πinx), n = 1..12, with R = √(lambda - 1/4). Every
    /// term is an eigenfunction of the hyperbolic Laplacian. Points on or below the real axis
    /// give zero.
    /// </summary>
    public static Complex ApproximateMaassWaveform(Complex z, double lambda)
    {
      double y = z.Imaginary;
      if (!(y > 0.0)) return Complex.Zero;
      double r = Math.Sqrt(Math.Max(lambda - 0.25, 0.0));

      Complex sum = Complex.Zero;
      for (int n = 1; n <= 12; n++)
      {
        double k = BesselKImaginaryOrder(r, TwoPi * n * y);
        sum += Math.Sqrt(y) * k * Complex.FromPolarCoordinates(1.0, TwoPi * n * z.Real);
      }
      return sum;
    }

    /// <summary>
    /// The modified Bessel function K of imaginary order ir, from its integral
    /// ∫ exp(-x cosh t) cos(r t) dt over t from 0 to infinity.
    /// </summary>
    private static double BesselKImaginaryOrder(double r, double x)
    {
      // The integrand is below 1e-17 once x cosh t exceeds 40.
      double limit = Math.Acosh(Math.Max(40.0 / x, 1.0)) + 1.0;
      return Integrate.OnClosedInterval(t => Math.Exp(-x * Math.Cosh(t)) * Math.Cos(r * t), 0.0, limit);
    }
    #endregion

    #region sigmoids and steps
    public static double Logistic(double x) => 1.0 / (1.0 + Math.Exp(-x));
    /// <summary>
    /// The logistic curve with maximum l, steepness k and midpoint x0.
    /// </summary>
    public static double Logistic(double x, double l, double k, double x0) => l / (1.0 + Math.Exp(-k * (x - x0)));
    /// <summary>
    /// The inverse of the standard logistic function.
    /// </summary>
    public static double Logit(double p) => Math.Log(p / (1.0 - p));
    /// <summary>
    /// The inverse of <see cref="Logistic(double, double, double, double)"/>.
    /// </summary>
    public static double Logit(double y, double l, double k, double x0) => x0 - Math.Log(l / y - 1.0) / k;

    private static double Unit(double x) => x <= 0.0 ? 0.0 : x >= 1.0 ? 1.0 : x;

    /// <summary>
    /// Cubic Hermite step from 0 at or below 0 to 1 at or above 1.
    /// </summary>
    public static double SmoothStep(double x)
    {
      x = Unit(x);
      return x * x * (3.0 - 2.0 * x);
    }
    public static double SmoothStep(double x, double edge0, double edge1) => SmoothStep((x - edge0) / (edge1 - edge0));
    /// <summary>
    /// The inverse of <see cref="SmoothStep(double)"/> on [0, 1]: x = 1/2 - sin(asin(1 - 2y) / 3).
    /// </summary>
    public static double SmoothStepInverse(double y)
    {
      y = Unit(y);
      return 0.5 - Math.Sin(Math.Asin(1.0 - 2.0 * y) / 3.0);
    }
    /// <summary>
    /// Quintic step with zero first and second derivatives at both ends.
    /// </summary>
    public static double SmootherStep(double x)
    {
      x = Unit(x);
      return x * x * x * (x * (6.0 * x - 15.0) + 10.0);
    }
    public static double SmootherStep(double x, double edge0, double edge1) => SmootherStep((x - edge0) / (edge1 - edge0));
    /// <summary>
    /// Septic step with zero first, second and third derivatives at both ends.
    /// </summary>
    public static double SmoothestStep(double x)
    {
      x = Unit(x);
      double x4 = x * x * x * x;
      return x4 * (35.0 + x * (-84.0 + x * (70.0 - 20.0 * x)));
    }
    public static double SmoothestStep(double x, double edge0, double edge1) => SmoothestStep((x - edge0) / (edge1 - edge0));

    public static double SmoothStepDerivative(double x)
    {
      if (x <= 0.0 || x >= 1.0) return 0.0;
      return 6.0 * x * (1.0 - x);
    }
    public static double SmootherStepDerivative(double x)
    {
      if (x <= 0.0 || x >= 1.0) return 0.0;
      double u = x * (1.0 - x);
      return 30.0 * u * u;
    }
    public static double SmoothestStepDerivative(double x)
    {
      if (x <= 0.0 || x >= 1.0) return 0.0;
      double u = x * (1.0 - x);
      return 140.0 * u * u * u;
    }

    /// <summary>
    /// The blend used where two values meet in a smooth minimum or maximum.
    /// </summary>
    public enum SmoothLimit
    {
      None,
      Chamfer,
      Polynomial,
      Cubic,
      Circular,
      Exponential
    }

    /// <summary>
    /// A minimum of a and b that blends across a zone of width k. A width of zero or less, or the
    /// None kind, gives the sharp minimum.
    /// </summary>
    public static double SmoothMin(double a, double b, SmoothLimit kind, double k)
    {
      double min = Math.Min(a, b);
      if (kind == SmoothLimit.None || !(k > 0.0)) return min;

      double h = Math.Max(k - Math.Abs(a - b), 0.0) / k;
      switch (kind)
      {
        case SmoothLimit.Chamfer:
          return Math.Min(min, (a + b - k) * Math.Sqrt(0.5));
        case SmoothLimit.Polynomial:
          return min - 0.25 * h * h * k;
        case SmoothLimit.Cubic:
          return min - h * h * h * k / 6.0;
        case SmoothLimit.Circular:
          return min - k * 0.5 * (1.0 + h - Math.Sqrt(1.0 - h * (h - 2.0)));
        case SmoothLimit.Exponential:
          double r = Math.Pow(2.0, -a / k) + Math.Pow(2.0, -b / k);
          return -k * Math.Log2(r);
        default:
          return min;
      }
    }

    /// <summary>
    /// A maximum of a and b that blends across a zone of width k.
    /// </summary>
    public static double SmoothMax(double a, double b, SmoothLimit kind, double k) => -SmoothMin(-a, -b, kind, k);
    #endregion

    #region combinatorics
    /// <summary>
    /// n! exactly. The token is checked while multiplying.
    /// </summary>
    public static BigInteger Factorial(int n, CancellationToken token)
    {
      if (n < 0) throw new ArgumentOutOfRangeException(nameof(n), "Factorials of negative integers are not defined.");
      BigInteger product = BigInteger.One;
      for (int i = 2; i <= n; i++)
      {
        if ((i & 1023) == 0) token.ThrowIfCancellationRequested();
        product *= i;
      }
      return product;
    }
    public static BigInteger Factorial(int n) => Factorial(n, CancellationToken.None);

    /// <summary>
    /// x! as a double: the exact product for whole numbers, Γ(x + 1) otherwise.
    /// </summary>
    public static double Factorial(double x, CancellationToken token)
    {
      if (x == Math.Floor(x) && x >= 0.0 && x <= 170.0)
      {
        double product = 1.0;
        for (int i = 2; i <= (int)x; i++)
          product *= i;
        return product;
      }
      token.ThrowIfCancellationRequested();
      return SpecialFunctions.Gamma(x + 1.0);
    }
    public static double Factorial(double x) => Factorial(x, CancellationToken.None);

    /// <summary>
    /// 1 / n!.
    /// </summary>
    public static double FactorialInverse(int n) => 1.0 / Factorial((double)n);

    /// <summary>
    /// The binomial coefficient n over k exactly, zero when k lies outside 0 to n.
    /// </summary>
    public static BigInteger BinomialCoefficient(int n, int k, CancellationToken token)
    {
      if (k < 0 || k > n) return BigInteger.Zero;
      k = Math.Min(k, n - k);
      BigInteger result = BigInteger.One;
      for (int i = 1; i <= k; i++)
      {
        if ((i & 1023) == 0) token.ThrowIfCancellationRequested();
        result = result * (n - k + i) / i;
      }
      return result;
    }

    /// <summary>
    /// The binomial coefficient n over k as a double. Whole arguments use the exact product,
    /// others Γ(n+1) / (Γ(k+1) Γ(n-k+1)).
    /// </summary>
    public static double Binomial(double n, double k, CancellationToken token)
    {
      if (n == Math.Floor(n) && k == Math.Floor(k) && n >= 0 && n <= int.MaxValue)
        return (double)BinomialCoefficient((int)n, (int)Math.Max(Math.Min(k, int.MaxValue), int.MinValue), token);
      return SpecialFunctions.Gamma(n + 1.0) / (SpecialFunctions.Gamma(k + 1.0) * SpecialFunctions.Gamma(n - k + 1.0));
    }
    public static double Binomial(double n, double k) => Binomial(n, k, CancellationToken.None);

    /// <summary>
    /// The n-th harmonic number 1 + 1/2 + ... + 1/n.
    /// </summary>
    public static double Harmonic(int n) => n <= 0 ? 0.0 : SpecialFunctions.Harmonic(n);
    #endregion

    #region means
    /// <summary>
    /// Kinds of average. Entropy treats the values as probabilities and gives their Shannon
    /// entropy in nats. Geometric is the n-th root of the product (NaN for negative values).
    /// </summary>
    public enum MeanKind
    {
      Arithmetic,
      Harmonic,
      Entropy,
      Geometric
    }

    public static double Mean(MeanKind kind, params double[] values)
    {
      if (values == null || values.Length == 0) return double.NaN;
      double sum = 0.0;
      switch (kind)
      {
        case MeanKind.Harmonic:
          foreach (double v in values) sum += 1.0 / v;
          return values.Length / sum;
        case MeanKind.Entropy:
          foreach (double p in values)
            if (p > 0.0) sum -= p * Math.Log(p);
          return sum;
        case MeanKind.Geometric:
          foreach (double v in values) sum += Math.Log(v);
          return Math.Exp(sum / values.Length);
        default:
          foreach (double v in values) sum += v;
          return sum / values.Length;
      }
    }

    /// <summary>
    /// Arithmetic mean of two values.
    /// </summary>
    public static double AM(double a, double b) => 0.5 * (a + b);
    /// <summary>
    /// Geometric mean of two values.
    /// </summary>
    public static double GM(double a, double b) => Math.Sqrt(a * b);
    /// <summary>
    /// Harmonic mean of two values.
    /// </summary>
    public static double HM(double a, double b) => 2.0 * a * b / (a + b);
    /// <summary>
    /// Arithmetic-geometric mean of two values.
    /// </summary>
    public static double AGM(double a, double b)
    {
      if (a < 0.0 || b < 0.0) return double.NaN;
      for (int i = 0; i < 64 && Math.Abs(a - b) > 1e-15 * Math.Abs(a); i++)
      {
        double an = 0.5 * (a + b);
        b = Math.Sqrt(a * b);
        a = an;
      }
      return a;
    }
    #endregion

    #region other
    /// <summary>
    /// The cross ratio (a, b; c, d) = ((c - a)(d - b)) / ((c - b)(d - a)).
    /// </summary>
    public static double CrossRatio(double a, double b, double c, double d) => ((c - a) * (d - b)) / ((c - b) * (d - a));

    /// <summary>
    /// Finds x where a monotone function reaches y, starting at the guess: the bracket grows in
    /// doubling steps until it holds y, then bisection narrows it. NaN if no bracket is found.
    /// </summary>
    public static double FindMonotoneY(Func<double, double> f, double guess, double y)
    {
      double step = Math.Max(Math.Abs(guess), 1.0);
      double a = guess, b = guess;
      double fa = f(a) - y, fb = fa;
      if (fa == 0.0) return a;

      bool increasing = f(guess + 1e-6 * step) >= f(guess);
      for (int i = 0; i < 100 && Math.Sign(fa) == Math.Sign(fb); i++)
      {
        // Move towards the side where the function passes y.
        bool right = (fa < 0.0) == increasing;
        if (right) b += step; else a -= step;
        fa = f(a) - y;
        fb = f(b) - y;
        step *= 2.0;
      }
      if (Math.Sign(fa) == Math.Sign(fb)) return double.NaN;

      for (int i = 0; i < 200; i++)
      {
        double m = 0.5 * (a + b);
        double fm = f(m) - y;
        if (fm == 0.0 || b - a < 1e-12 * Math.Max(1.0, Math.Abs(m))) return m;
        if (Math.Sign(fm) == Math.Sign(fa)) { a = m; fa = fm; }
        else { b = m; fb = fm; }
      }
      return 0.5 * (a + b);
    }
    #endregion
  }
}
