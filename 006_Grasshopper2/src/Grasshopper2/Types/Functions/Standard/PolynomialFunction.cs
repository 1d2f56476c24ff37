/*
 * Represents a polynomial by its coefficients in ascending power order, and provides evaluation,
 * notation, storage, derivative, integral and a graph window for it. FromPoints fits a polynomial
 * through sample points and retries with growing x jitter when the fit throws. ToPoints produces
 * the samples that the editor turns back into a polynomial through FromPoints. FromFactors builds
 * the simplest function type for a coefficient array, and Convolve multiplies two coefficient
 * arrays. Derivatives, integrals and roots go through MathNet's Polynomial, which takes
 * coefficients in the same ascending order.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using MathNet.Numerics;

using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-DD90-4191-960D-82D8DA934760")]
  public class PolynomialFunction : FunctionWithCaching, IPolynomial
  {
    /// <summary>
    /// Index equals power: _factors[i] multiplies x^i. Y, Notation, ToPoints, DomainEstimate and
    /// the calculus emitters all read it this way.
    /// </summary>
    private readonly double[] _factors;

    private static readonly Nomen _nomen = new Nomen("Polynomial", "A polynomial of variable degree fitted through a set of points.", "Functions", "Polynomial", 1, Rank.Normal);
    /// <summary>Default <see cref="PolynomialFunction"/>.</summary>
    public PolynomialFunction() : this(0.0, -2.0, 1.0) { }

    /// <summary>Initialise a new <see cref="PolynomialFunction"/>.</summary>
    /// <param name="factors">Polynomial factors in ascending order.</param>
    public PolynomialFunction(params double[] factors) : base(_nomen)
    {
      _factors = factors.Duplicate();
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      // Written under the key "Factors" after the base data. The reader constructor reads the same
      // key, so the two must stay in step.
      writer.Number64Array("Factors", Factors);
    }

    public PolynomialFunction(IReader reader) : base(reader)
    {
      _factors = reader.Number64Array("Factors");
    }

    #region helpers

    /// <summary>
    /// Trailing zero coefficients are dropped first, so the real degree decides the result:
    /// constant, line, parabola or general polynomial.
    /// </summary>
    internal static Function FromFactors(double[] factors)
    {
      int len = factors.Length - 1;
      while (len > 0 && factors[len] == 0.0) len--;
      // len is 0 when there is one coefficient or all higher terms are zero. It is -1 for an empty
      // array, which yields the scalar 0.
      if (len <= 0) return new ScalarFunction(factors.Length == 0 ? 0.0 : factors[0]);
      if (len == 1) return new LinearFunction(factors[1], factors[0]);
      if (len == 2)
      {
        double a = factors[2];
        double b = factors[1];
        double c = factors[0];
        // Converts ax² + bx + c to vertex form a(x - h)² + k with h = -b/2a and k = c - b²/4a.
        // Example: (1, -2, 1) gives a = 1, h = 1, k = 0.
        return new ParabolaFunction(a, -b / (2.0 * a), c - (b * b / (4.0 * a)));
      }
      // With no trailing zeros the array is passed on as is. Otherwise only the first len + 1
      // coefficients are kept; for example (1, 0, 0, 3, 0) has len 3 and becomes (1, 0, 0, 3).
      if (len == factors.Length - 1) return new PolynomialFunction(factors);

      var trimmed = new double[len + 1];
      Array.Copy(factors, trimmed, trimmed.Length);
      return new PolynomialFunction(trimmed);
    }
    #endregion

    #region helpers
    /// <summary>Convolve two polynomials together, using arrays of coefficients with the constant term first.</summary>
    /// <param name="a">First polynomial.</param>
    /// <param name="b">Second polynomial.</param>
    /// <returns>Output polynomial.</returns>
    internal static double[] Convolve(double[] a, double[] b)
    {
      // Multiplying polynomials of degrees m and n gives degree m + n, hence a.Length + b.Length -
      // 1 slots. Example: (1, 1) and (1, -1) give (1, 0, -1), that is (1 + x)(1 - x) = 1 - x².
      double[] result = new double[a.Length + b.Length - 1];
      for (int i = 0; i < a.Length; i++)
      {
        // Each pair of terms x^i and x^j adds its product into the x^(i+j) slot.
        for (int j = 0; j < b.Length; j++) result[i + j] += a[i] * b[j];
      }

      return result;
    }
    #endregion

    #region from coordinates

    /// <summary>
    /// Fits a polynomial of degree n - 1 through n samples. If the fit throws, every x is moved by
    /// a random offset and the fit runs again. This repeats up to 32 times, with the offset size
    /// growing from 1e-16 towards 1.0.
    /// </summary>
    public static PolynomialFunction FromPoints(params Point2d[] samples)
    {
      double[] xs = samples.Convert(s => s.X);
      double[] ys = samples.Convert(s => s.Y);
      double minN = 1e-16;
      double maxN = 1.0;
      int tryLimit = 32;

      for (int i = 1; i <= tryLimit; i++)
      {
        // The seed is the attempt number, so the jitter, and with it the result, repeats for the
        // same input.
        var rnd = new System.Random(i);

        // The first attempt uses the x values unchanged.
        PolynomialFunction p = FromPointsInternal(xs, ys);
        if (p != null)
        {
          return p;
        }

        // Offsets are added to the already shifted xs, so they accumulate over attempts.
        double q = NoiseMagnitude(i, tryLimit, minN, maxN);
        for (int j = 0; j < xs.Length; j++)
          xs[j] += rnd.NextDouble(-q, q);
      }

      // Reached only when every attempt failed. The two zero coefficients evaluate to zero
      // everywhere.
      return new PolynomialFunction(new double[2]);
    }

    private static PolynomialFunction FromPointsInternal(double[] x, double[] y)
    {
      try
      {
        // Fitting degree x.Length - 1 with as many samples as coefficients makes this an
        // interpolating fit, solved through the normal equations.
        return new PolynomialFunction(
          Fit.Polynomial(x, y, x.Length - 1, MathNet.Numerics.LinearRegression.DirectRegressionMethod.NormalEquations)
        );
      }
      catch (Exception e)
      {
        // Failures are logged under the FromPoints name and returned as null, which makes the
        // caller retry with jitter.
        Logger.Add(e, nameof(PolynomialFunction) + "." + nameof(FromPoints) + "()");
        return null;
      }
    }

    /// <summary>Exponential noise profile.</summary>
    /// <param name="attempt">Current attempt, must be greater than zero.</param>
    /// <param name="maxAttempts">Maximum number of attempts, must greater than zero.</param>
    /// <param name="minNoise">Lower bound of noise, must be non-negative.</param>
    /// <param name="maxNoise">Upper bound of noise, must be greater than the lower bound.</param>
    /// <returns>Noise magnitude.</returns>
    private static double NoiseMagnitude(int attempt, int maxAttempts, double minNoise = 1e-16,
      double maxNoise = 1.0)
    {
      if (attempt <= 0) return 0.0;
      if (attempt == 1) return minNoise;
      if (attempt >= maxAttempts) return maxNoise;
      // Interpolates geometrically between the bounds. With the defaults, attempt 16 of 32 gives
      // 1e-16 · (1e16)^0.5 = 1e-8.
      return minNoise * Math.Pow(maxNoise / minNoise, (double)attempt / maxAttempts);
    }
    #endregion

    /// <summary>
    /// Samples the polynomial at x = 0..n-1, one point per coefficient. The editor uses these as
    /// draggable samples, and refitting them gives back the same degree.
    /// </summary>
    public Point2d[] ToPoints()
    {
      // MathNet's Polynomial takes coefficients in the same ascending order as _factors.
      var p = new MathNet.Numerics.Polynomial(_factors);
      var rs = new Point2d[_factors.Length];

      for (int i = 0; i < rs.Length; i++)
      {
        rs[i] = new Point2d(i, p.Evaluate(i));
      }

      return rs;
    }

    #region IFunction<double> implementation
    /// <summary>
    /// Sums _factors[i]·x^i term by term. Example: (0, -2, 1) at x = 3 gives -6 + 9 = 3.
    /// </summary>
    public override double Y(double x)
    {
      double r = 0.0;
      for (int i = 0; i < _factors.Length; i++)
      {
        // Zero coefficients are skipped, so a power that overflows to infinity cannot produce 0·∞
        // = NaN.
        if (!_factors[i].Equals(0.0)) r += _factors[i] * Math.Pow(x, i);
      }

      return r;
    }
    #endregion

    /// <summary>Get polynomial coefficients in ascending order.</summary>
    public double[] Factors => _factors.Duplicate();

    /// <summary>
    /// Terms are built in ascending power. Each magnitude goes into chunks and its sign into toks,
    /// and both lists are then reversed so the highest power comes first. Example: for (0, -2, 1)
    /// the x term is stored as negative and x² as positive, giving x², then " - ", then the x term.
    /// </summary>
    public override string Notation
    {
      get
      {
        var chunks = new List<string>(_factors.Length);
        var toks = new List<bool>(_factors.Length);
        for (int i = 0; i < _factors.Length; i++)
        {
          // Coefficients within 1e-10 of zero are left out. The negated comparison also skips NaN.
          if (!(Math.Abs(_factors[i]) > 1e-10)) continue;
          double value = _factors[i];
          double av = Math.Abs(value);
          bool p = value >= 0.0;
          toks.Add(p);
          // A magnitude of 1 is written without a factor, so x rather than 1·x. The constant term
          // still always shows its number.
          string pre = Math.Abs(av - 1.0) < 1e-10 ? string.Empty : Num(av) + "·";
          if (i == 0)
          {
            chunks.Add(Num(av));
          }
          else if (i == 1)
          {
            chunks.Add(pre + "x");
          }
          else
          {
            chunks.Add(pre + "x" + Prose.ToSuperscript(i.ToString()));
          }
        }

        // A polynomial with no visible term is written as 0.0.
        if (chunks.Count == 0)
        {
          chunks.Add("0.0");
          toks.Add(true);
        }

        chunks.Reverse();
        toks.Reverse();

        var sb = new StringBuilder();
        for (int i = 0; i < chunks.Count; i++)
        {
          // The leading term takes a bare minus sign. Later terms are joined with a spaced plus or
          // minus.
          if (i == 0)
          {
            if (toks[i])
            {
              sb.Append(chunks[i]);
            }
            else
            {
              sb.Append("-" + chunks[i]);
            }
          }
          else
          {
            if (toks[i])
            {
              sb.Append(" + " + chunks[i]);
            }
            else
            {
              sb.Append(" - " + chunks[i]);
            }
          }
        }

        return sb.ToString();
      }
    }
    public override FunctionUi Ui => new PolynomialFunctionUi(this);
    /// <summary>
    /// The x window spans the real roots of the polynomial and of its derivative (the turning
    /// points). It is padded on each side by a quarter of their spread, with a minimum pad of 1.
    /// Example: marks at -1 and 3 give the window -2 to 4, and a single mark at 0 gives -1 to 1.
    /// </summary>
    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      // Graph X-marks: real roots and turning points.
      var marks = new List<double>();
      CollectRealRoots(new MathNet.Numerics.Polynomial(_factors), marks);
      CollectRealRoots(new MathNet.Numerics.Polynomial(_factors).Differentiate(), marks);

      if (marks.Count == 0)
      {
        // Used when no real marks exist, as for a constant.
        base.DomainEstimate(out x0, out x1, out y0, out y1);
        return;
      }

      x0 = double.MaxValue;
      x1 = double.MinValue;
      foreach (double mark in marks)
      {
        x0 = Math.Min(x0, mark);
        x1 = Math.Max(x1, mark);
      }

      double pad = Math.Max(1.0, 0.25 * (x1 - x0));
      x0 = x0 - pad;
      x1 = x1 + pad;

      // The y range is derived by AutoCoDomain over the padded x window.
      AutoCoDomain(x0, x1, out y0, out y1, 100);
    }

    /// <summary>Collect meaningful real roots of a polynomial (skip tiny imaginary parts and non-finite).</summary>
    private static void CollectRealRoots(MathNet.Numerics.Polynomial polynomial, List<double> marks)
    {
      // A constant has no roots to add.
      if (polynomial.Degree < 1) return;

      System.Numerics.Complex[] roots;
      try
      {
        roots = polynomial.Roots();
      }
      catch
      {
        // If the root solve throws, this polynomial simply adds no marks.
        return;
      }

      foreach (System.Numerics.Complex r in roots)
      {
        if (double.IsNaN(r.Real) || double.IsInfinity(r.Real)) continue;
        // A root counts as real when its imaginary part is within 1e-9 · (1 + |Re|), a tolerance
        // that grows with the root's size. At Re = 1000 the limit is about 1.0e-6.
        if (Math.Abs(r.Imaginary) > 1e-9 * (1.0 + Math.Abs(r.Real))) continue;
        marks.Add(r.Real);
      }
    }

    #region Abstract
    protected override Function EmitDerivative()
    {
      // MathNet computes the derivative or integral on the coefficients, and the result is wrapped
      // again as a PolynomialFunction.
      return new PolynomialFunction(new MathNet.Numerics.Polynomial(Factors).Differentiate().Coefficients);
    }
    protected override Function EmitIntegral()
    {
      return new PolynomialFunction(new MathNet.Numerics.Polynomial(Factors).Integrate().Coefficients);
    }
    #endregion

    #region IPolynomial implementation

    /// <summary>
    /// Gives the same coefficients as Factors, through the IPolynomial interface.
    /// </summary>
    double[] IPolynomial.Coefficients => _factors.Duplicate();
    #endregion
  }
}
