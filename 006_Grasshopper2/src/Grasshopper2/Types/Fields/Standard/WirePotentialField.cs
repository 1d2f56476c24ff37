using Grasshopper2.Extensions;
using MathNet.Numerics;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// Represents a field of electric potential from a charged wire.
  /// </summary>
  [GrasshopperIO.IoId("00000000-8557-c80f-eff1-4c44daba1d5c")]
  public class WirePotentialField : ScalarField
  {
    /// <summary>
    /// This is the falloff exponent in 1/r^alpha. 1 gives the physical line-charge potential; other
    /// values generalise it.
    /// </summary>
    private readonly int _alpha;
    private readonly double _charge;
    private readonly Line[] _segments;

    // Cached work
    private readonly double _density; // λ (linear charge density)
    private readonly Point3d[] _midpoints;
    private readonly Vector3d[] _directions;
    private readonly double[] _lengths;

    /// <summary>
    /// Integrates ∫ cos^n(θ) dθ from θ = <paramref name="a"/> to θ = <paramref name="b"/>.
    /// Recurrence: F(θ,n) = sinθ·cos^{n-1}θ/n + ((n-1)/n)F(θ,n-2); F(θ,0) = θ; F(θ,1) = sinθ.
    /// </summary>
    private static double IntegratePowerOfCosine(double a, double b, int n)
    {
      // The recurrence steps n down by 2 until it reaches 0 or 1. Negative n would never terminate
      // correctly.
      if (n < 0) throw new ArgumentOutOfRangeException(nameof(n), "n must be ≥ 0");

      if (double.IsNaN(a) || double.IsNaN(b)) return double.NaN;
      // Equal limits give zero, which avoids needless trigonometry.
      if (a == b) return 0.0; // ∫ from x1 to x1 is always 0

      double sinA = Math.Sin(a), cosA = Math.Cos(a);
      double sinB = Math.Sin(b), cosB = Math.Cos(b);

      // Collect coefficients from the recursion until we reach n ∈ {0,1}
      var coeffs = new Stack<(int n, double c)>();
      double c = 1.0;
      int m = n;
      // Coefficients are pushed from the top power downward so they can be added back in ascending
      // order. For example, n = 4 pushes (4,1) and (2,0.75) and leaves c = 0.375.
      while (m >= 2)
      {
        coeffs.Push((m, c));
        c *= (m - 1.0) / m; // ((n-1)/n) * ((n-3)/(n-2)) * ...
        m -= 2;
      }

      double sum;
      if (m == 0) // n even
        sum = b - a;               // ∫θ
      else       // n odd
        sum = sinB - sinA;        // ∫cosθ

      // Fold back up using closed forms for the odd/even terms
      double I = c * sum;
      while (coeffs.Count > 0)
      {
        var (pow, coef) = coeffs.Pop();
        double termB = sinB * Math.Pow(cosB, pow - 1);
        double termA = sinA * Math.Pow(cosA, pow - 1);
        // Each level adds c/m·[sinθ cos^(m-1)θ]. For n = 4 the total is 0.375θ + 0.375 sin·cos +
        // 0.25 sin·cos³ evaluated between a and b.
        I += coef / pow * (termB - termA);
      }

      return I;
    }

    #region Analytical formula / closed form

    /// <summary>
    /// I_α = ∫ ds / (ρ² + (x − s)²)^{α/2}, over the segment s ∈ [−L/2, L/2].
    /// </summary>
    private static double Ialpha(int alpha, double L, double x, double rho)
    {
      if (alpha < 0) throw new ArgumentOutOfRangeException(nameof(alpha), "alpha must be ≥ 0");
      if (L < 0.0) throw new ArgumentOutOfRangeException(nameof(L), "L must be ≥ 0");

      // A zero-length segment contributes nothing. Precompute also zeroes invalid lengths.
      if (L == 0.0) return 0; // finite charge over zero length
      if (alpha == 0) return L;

      // The integral is symmetric about the midpoint, so only |x| matters.
      x = Math.Abs(x); // normalize to read in the positive x-axis

      // Beyond the ends and close to the axis, use the series expansion
      double d = x - 0.5 * L;
      // Off the segment's end and close to its axis, the closed forms lose precision, so the
      // series is used while rho is at most half the distance to the near end.
      if (d > 0.0 && rho * rho <= 0.25 * d * d)
        return IalphaBeyondEnds(alpha, L, x, rho);

      // Zero rho here means the point lies within the segment span, and the integral diverges.
      // Callers drop infinite results.
      if (rho == 0.0)
      {
        // On the wire segment itself the potential is singular.
        return double.PositiveInfinity;
      }

      // axial distances from the point to both ends of the segment
      var t1 = 0.5 * L - x;
      // t1 is signed. Beyond the near end it is negative, and the asinh/atan terms then subtract
      // the overhang.
      var t2 = x + 0.5 * L;
      var r1 = Math.Sqrt(rho * rho + t1 * t1);
      var r2 = Math.Sqrt(rho * rho + t2 * t2);

      // straightforward closed form evaluations:
      return alpha switch
      {
        0 => L,

        1 => Trig.Asinh(t1 / rho) + Trig.Asinh(t2 / rho),

        2 => (Math.Atan(t1 / rho) + Math.Atan(t2 / rho)) / rho,

        3 => (t1 / r1 + t2 / r2) / (rho * rho),

        4 => (0.5 * Math.Atan(t1 / rho) + 0.5 * (rho * t1) / (r1 * r1)
            - (0.5 * Math.Atan(-t2 / rho) + 0.5 * (rho * -t2) / (r2 * r2))) / (rho * rho * rho),

        _ =>
            Math.Pow(rho, 1 - alpha)
            * IntegratePowerOfCosine(Math.Atan(-t2 / rho), Math.Atan(t1 / rho), alpha - 2)
      };
    }

    /// <summary>
    /// Series expansion for x &gt; L/2, valid when ρ is small compared to the distance to the nearest end.
    /// </summary>
    /// <param name="alpha">Exponent of the distance falloff.</param>
    /// <param name="L">Length of the segment.</param>
    /// <param name="x">Axial distance from the segment midpoint.</param>
    /// <param name="rho">Radial distance from the segment axis.</param>
    private static double IalphaBeyondEnds(int alpha, double L, double x, double rho)
    {
      double p = x - 0.5 * L; // distance to the near end
      double q = x + 0.5 * L; // distance to the far end
      double rho2_over_p2 = (rho * rho) / (p * p); // small
      double ratio = p / q; // in (0,1)
      // The integral from p to q of u^-k is p^(1-k)(1-(p/q)^(k-1))/(k-1). The factor is only
      // correct for k = alpha, i.e. the first term.
      double p1malpha = Math.Pow(p, 1.0 - alpha);

      // Sum_{i=0}^∞ C(-α/2, i) * ρ^(2i) * ∫_p^q u^-(α+2i) du
      double sum = 0.0;

      double ci = 1.0;             // C(-α/2,0)
      double rpow = 1.0;             // (ρ/p)^(2i)
      // The ratio rho²/p² is at most 1/4, so terms shrink geometrically and 256 terms is only a
      // cap.
      for (int i = 0; i < 256; i++)    // converges super fast; safety cap
      {
        int k = alpha + 2 * i;  // exponent of the integrand
        double integral;
        if (k == 0)
          integral = L;
        else if (k == 1)
          integral = Math.Log(q / p);
        else
          integral = p1malpha * (1.0 - Math.Pow(ratio, k - 1)) / (k - 1);

        double termi = ci * rpow * integral;
        sum += termi;

        // Stops once a term drops below about double precision relative to the total; i = 0 is
        // always kept.
        if (i > 0 && Math.Abs(termi) <= 1e-17 * Math.Abs(sum))
          break;

        // advance C(-α/2, i+1) / C(-α/2, i) = (−(α/2 + i)) / (i+1)
        ci *= -(0.5 * alpha + i) / (i + 1.0);
        rpow *= rho2_over_p2;
      }

      return sum;
    }

    #endregion

    #region Analytical gradient

    /// <summary>
    /// Derivatives of I_α along the segment axis and in the radial direction:
    /// ∂I/∂x = R_2^(−α) − R_1^(−α), ∂I/∂ρ = −α · ρ · I_{α+2}.
    /// </summary>
    private static (double, double) GradIalpha(int alpha, double L, double x, double rho)
    {
      var r2 = Math.Sqrt((x + 0.5 * L) * (x + 0.5 * L) + rho * rho);
      var r1 = Math.Sqrt((x - 0.5 * L) * (x - 0.5 * L) + rho * rho);
      // The axial derivative is the difference of the end falloffs, r2^-α minus r1^-α. Zero length
      // or alpha 0 gives 0.
      var t1 = alpha == 0 || L == 0.0 ? 0.0
          : Math.Pow(r2, -alpha) - Math.Pow(r1, -alpha);
      var t2 = alpha == 0 || L == 0.0 ? 0.0
          : (rho == 0.0 && Math.Abs(x) <= 0.5 * L)
                ? double.PositiveInfinity
                : -alpha * rho * Ialpha(alpha + 2, L, x, rho);
      return (t1, t2);
    }

    #endregion

    ///<inheritdoc />
    public WirePotentialField(Line[] segments, double charge, int alpha)
    {
      // Invalid lines are rejected up front. A null array throws from LINQ before this check.
      if (!segments.All(s => s.IsValid))
        throw new Exception("Only valid segments are allowed.");

      _segments = segments;
      _charge = charge;
      _alpha = alpha;
      Precompute(_segments, _charge, out _density, out _midpoints, out _directions, out _lengths);
    }

    private static void Precompute(Line[] segments, double charge, out double density, out Point3d[] midpoints, out Vector3d[] directions, out double[] lengths)
    {
      int n = segments.Length;
      midpoints = new Point3d[n];
      directions = new Vector3d[n];
      lengths = new double[n];
      var wireLength = 0.0;
      for (int i = 0; i < n; i++)
      {
        var d = segments[i].To - segments[i].From;
        var len = d.Length;
        // Degenerate or non-finite segments get length 0 and are skipped during evaluation. Their
        // direction is left unnormalised and unused.
        if (len > 0 && RhinoMath.IsValidDouble(len)) d /= len; else len = 0; // ignore zero length wire
        lengths[i] = len;
        midpoints[i] = 0.5 * segments[i].From + 0.5 * segments[i].To;
        directions[i] = d;
        wireLength += lengths[i];
      }

      // If no segment has length, density is 0 and the field is zero everywhere.
      density = wireLength > 0 ? charge / wireLength : 0;
    }

    ///<inheritdoc />
    public WirePotentialField(Line line, double charge, int alpha) : this([line], charge, alpha) { }

    ///<inheritdoc />
    public WirePotentialField(Polyline polyline, double charge, int alpha) : this(polyline.GetSegments(), charge, alpha) { }

    #region IO

    /// <inheritdoc />
    public override void Store(GrasshopperIO.IWriter writer)
    {
      writer.Integer32("Alpha", _alpha);
      writer.Number64("Charge", _charge);
      // The count is written first so the reader can size the array before reading segments named
      // L0, L1, ….
      writer.Integer32("Count", _segments.Length);

      for (var i = 0; i < _segments.Length; i++)
        writer.Line(new GrasshopperIO.Name("L", i), _segments[i]);
    }

    /// <inheritdoc />
    public WirePotentialField(GrasshopperIO.IReader reader)
    {
      _alpha = reader.Integer32("Alpha");
      _charge = reader.Number64("Charge");

      int n = reader.Integer32("Count");

      _segments = new Line[n];
      for (var i = 0; i < _segments.Length; i++)
        _segments[i] = reader.Line(new GrasshopperIO.Name("L", i));

      // Cached values are not stored; they are rebuilt from segments and charge exactly as the
      // other constructor does.
      Precompute(_segments, _charge, out _density, out _midpoints, out _directions, out _lengths);
    }

    #endregion

    /// <inheritdoc />
    public override string Name => "Electric wire potential";

    ///<inheritdoc />
    public override double ScalarAt(Point3d point)
    {
      var phi = 0.0;
      for (int i = 0; i < _segments.Length; i++)
      {
        var len = _lengths[i];
        if (len <= 0) continue;

        var dir = _directions[i];
        var mid = _midpoints[i];
        var d = point - mid;
        // proj is the signed axial offset from the midpoint, and res is the radial distance used
        // by Ialpha.
        var proj = d * dir;
        // removal of tangent component turns vector into radial
        var foot = mid + proj * dir;
        var res = foot.DistanceTo(point); // closest distance from the point to the wire

        var I = Ialpha(_alpha, len, proj, res);
        // Points on a segment give an infinite term, which is skipped so other segments still
        // contribute.
        if (!double.IsNaN(I) && !double.IsInfinity(I))
          phi += I;
      }

      return phi * _density;
    }

    ///<inheritdoc />
    public override Vector3d AnalyticalGradientAt(Point3d point)
    {
      var phi = Vector3d.Zero;
      for (int i = 0; i < _segments.Length; i++)
      {
        var len = _lengths[i];
        if (len <= 0) continue;

        var dir = _directions[i];
        var mid = _midpoints[i];
        var x = point - mid;
        var proj = x * dir;
        var foot = proj * dir + mid;
        var dr = point - foot;
        var res = foot.DistanceTo(point);

        // The tangent part acts along the segment direction and the radial part along the unit
        // vector from the axis to the point.
        var (tangent, radial) = GradIalpha(_alpha, len, proj, res);

        // On the axis there is no radial direction, so only the axial part is added.
        if (res > 0 && RhinoMath.IsValidDouble(res))
        {
          dr /= res;
          phi += new Vector3d(
              tangent * dir.X + radial * dr.X,
              tangent * dir.Y + radial * dr.Y,
              tangent * dir.Z + radial * dr.Z);
        }
        else
          phi += new Vector3d(tangent * dir.X, tangent * dir.Y, tangent * dir.Z);
      }

      return phi * _density;
    }
  }
}
