/*
 * Computes an indefinite integral from 0 of a function by adaptive trapezoid sampling, cached per
 * unit interval. Each UnitArea covers [k, k+1] and stores sorted sample positions, function values
 * and running areas measured from 0. Extend builds the next unit by recursively splitting a
 * trapezoid into four until the split stops changing the area beyond the tolerance. IntegralAt
 * picks the unit from the integer part of x, grows the list through ExtendSampling when x lies
 * past the last unit, then interpolates between the two samples around x.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Functions
{
  /// <summary>
  /// Mainly this class exists to compute and cache the function and integral values
  /// for unit integrals, and to provide fast bracketing and lookup for integral values
  /// bound to a subrange of a function.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public sealed class IndefiniteIntegral
  {
    /// <summary>
    /// Arguments at or above this value return the current accumulated total instead of sampling
    /// further.
    /// </summary>
    public const int MaximumParameter = 214748364;

    public IndefiniteIntegral(Func<double, double> function, double tolerance)
    {
      Function = function ?? throw new ArgumentNullException(nameof(function));
      // Stored as the absolute value with a floor of 1e-12; ExtendSampling passes this stored
      // value to every later unit.
      Tolerance = Math.Max(Math.Abs(tolerance), 1e-12);

      // Seed unit at index -1 with a single zero sample, so the first Extend produces the unit
      // over [0, 1] with its running area starting at 0.
      double[] y0 = [0.0];
      var u0 = new UnitArea(-1, y0, y0, y0);

      _units = new List<UnitArea>(10)
      {
        u0.Extend(function, tolerance),
      };
      // Running total up to the end of the last built unit.
      _cumulative = _units[0].A.Last();
    }

    public Func<double, double> Function { get; }
    public double Tolerance { get; }

    /// <summary>
    /// Once the total passes ±1e12, IntegralAt stops adding units and returns the total for
    /// arguments beyond the built range.
    /// </summary>
    public bool MaxedOut => _cumulative > 1e12 || _cumulative < -1e12;
    /// <summary>
    /// Total samples held across all built units; the seed is not in the list and is not counted.
    /// </summary>
    public long SampleCount
    {
      get
      {
        long n = 0;
        foreach (var u in _units)
          n += u.A.Length;
        return n;
      }
    }

    /// <summary>
    /// Position k in the list holds the unit with Index k, covering [k, k+1].
    /// </summary>
    private readonly List<UnitArea> _units;
    private readonly object _lock = new();
    private double _cumulative;

    public double IntegralAt(double x)
    {
      // The integral is anchored at 0, so nothing left of it is accumulated.
      if (x <= 0.0)
        return 0.0;
      if (x >= MaximumParameter)
        return _cumulative;

      // Truncation picks the unit: x = 2.5 selects _units[2].
      int unit = (int)x;
      int available = _units.Count;
      if (unit >= available)
      {
        if (MaxedOut) return _cumulative;
        ExtendSampling(x);
      }

      var region = _units[unit];
      // An exact sample hit returns the stored running area.
      int index = Array.BinarySearch(region.X, x);
      if (index >= 0)
        return region.A[index];

      // The complement gives the first sample above x. X[0] equals the unit start, and x is above
      // it here, so index - 1 is at least 0.
      index = ~index;
      if (index >= region.X.Length)
        return region.A.Last();

      var x0 = region.X[index - 1];
      var y0 = region.Y[index - 1];
      var x1 = region.X[index];
      var y1 = region.Y[index];
      // Adds only the area from the left sample up to x under the straight segment joining the two
      // samples.
      double partialArea = Trapezoid.ComputeArea(x0, x1, y0, y1, x);
      return region.A[index - 1] + partialArea;
    }

    /// <summary>
    /// Appends units until the last one covers x; for x = 2.5 with only unit 0 built, units 1 and 2
    /// are added.
    /// </summary>
    private void ExtendSampling(double x)
    {
      lock (_lock)
      {
        var unit = _units.Last();

        while (x >= unit.Index + 1)
        {
          unit = unit.Extend(Function, Tolerance);
          _units.Add(unit);
          _cumulative = unit.A.Last();
        }
      }
    }
  }

  internal readonly struct UnitArea
  {
    public readonly int Index;
    public readonly double[] X;
    public readonly double[] Y;
    public readonly double[] A;

    public UnitArea(int index, double[] x, double[] y, double[] a)
    {
      if (x.Length != y.Length || x.Length != a.Length)
        throw new ArgumentException("All arrays must be of equal size.");

      Index = index;
      X = x;
      Y = y;
      A = a;
    }

    /// <summary>
    /// Builds the unit over [Index + 1, Index + 2]. Samples start with the left end and a zero
    /// area, and SubdivideAndApproximate appends each leaf's right end and area from left to right.
    /// The loop then turns the areas into running totals offset by this unit's final area.
    /// </summary>
    public UnitArea Extend(Func<double, double> function, double tolerance)
    {
      var xs = new List<double>() { Index + 1 };
      var ys = new List<double>() { function((Index + 1)) };
      var as_ = new List<double>() { 0.0 };

      int x0 = Index + 1;
      int x1 = Index + 2;
      var root = new Trapezoid(x0, x1, function(x0), function(x1));
      root.SubdivideAndApproximate(function, tolerance, xs, ys, as_);

      double sum = A.Last();
      for (int i = 0; i < as_.Count; i++)
      {
        sum += as_[i];
        as_[i] = sum;
      }

      return new UnitArea(x0, xs.ToArray(), ys.ToArray(), as_.ToArray());
    }
  }

  internal readonly struct Trapezoid
  {
    public Trapezoid(double x0, double x1, double y0, double y1)
    {
      X0 = x0;
      X1 = x1;
      Y0 = y0;
      Y1 = y1;

      Base = X1 - X0;
      Area = ComputeArea(Base, Y0, Y1);
      Size = Math.Max(Math.Abs(Y0), Math.Abs(Y1));

      // Splitting stops once the base is under 1e-4, or NumbersBetween counts fewer than 64
      // between the ends.
      CanSubdivide = true;
      if (Base < 1e-4)
        CanSubdivide = false;
      if (X0.NumbersBetween(X1) < 64uL)
        CanSubdivide = false;
    }

    public double X0 { get; }
    public double X1 { get; }
    public double Y0 { get; }
    public double Y1 { get; }

    public double Area { get; }
    public double Base { get; }
    public double Size { get; }
    public bool CanSubdivide { get; }

    public void Subdivide(Func<double, double> function, out Trapezoid a, out Trapezoid b, out Trapezoid c, out Trapezoid d)
    {
      if (!CanSubdivide)
        throw new Exception("This trapezoid can not be subdivided any further.");

      // A deterministic offset from the hash of X1 moves the first split point left of the quarter
      // mark and the third right of it by the same amount; the middle split stays at the midpoint.
      int hash = unchecked((int)X1.GetHashCode()) % 2048;
      double arhythmArcLen = Base * (hash - 1024) * (1.0 / 16384);

      double dx_4_a = 0.25 * Base - arhythmArcLen;
      double dx_4_c = 0.25 * Base + arhythmArcLen;

      double x_a = X0 + dx_4_a;
      double x_b = 0.5 * X0 + 0.5 * X1;
      double x_c = X0 + 0.5 * Base + dx_4_c;

      double y_a = function(x_a);
      double y_b = function(x_b);
      double y_c = function(x_c);

      a = new Trapezoid(X0, x_a, Y0, y_a);
      b = new Trapezoid(x_a, x_b, y_a, y_b);
      c = new Trapezoid(x_b, x_c, y_b, y_c);
      d = new Trapezoid(x_c, X1, y_c, Y1);
    }

    /// <summary>
    /// Recurses depth-first in A, B, C, D order, so emitted x values increase, which the binary
    /// search in IntegralAt needs. A span that cannot split is emitted whole.
    /// </summary>
    public void SubdivideAndApproximate(Func<double, double> function, double tolerance, List<double> x, List<double> y, List<double> a)
    {
      if (!CanSubdivide)
      {
        x.Add(X1);
        y.Add(Y1);
        a.Add(Area);
        return;
      }

      this.Subdivide(function, out var qA, out var qB, out var qC, out var qD);
      // The gap between one trapezoid and its four parts measures how far the function bends
      // inside this span.
      double partioning = Math.Abs(Area - (qA.Area + qB.Area + qC.Area + qD.Area));
      // Tolerance is divided by the base, so shorter spans get a looser threshold, and then
      // adjusted by Next(16).
      var saneTol = (tolerance / Base).Next(16); // treat tolerance as a fraction

      // Accepts the four parts as they are; otherwise each part is refined in turn.
      if (partioning < saneTol)
      {
        x.Add(qA.X1);
        y.Add(qA.Y1);
        a.Add(qA.Area);

        x.Add(qB.X1);
        y.Add(qB.Y1);
        a.Add(qB.Area);

        x.Add(qC.X1);
        y.Add(qC.Y1);
        a.Add(qC.Area);

        x.Add(qD.X1);
        y.Add(qD.Y1);
        a.Add(qD.Area);
      }
      else
      {
        qA.SubdivideAndApproximate(function, tolerance, x, y, a);
        qB.SubdivideAndApproximate(function, tolerance, x, y, a);
        qC.SubdivideAndApproximate(function, tolerance, x, y, a);
        qD.SubdivideAndApproximate(function, tolerance, x, y, a);
      }
    }

    /// <summary>
    /// Area of a trapezoid with base = dx, and left/right sizes a/b.
    /// </summary>
    internal static double ComputeArea(double dx, double a, double b)
    {
      return dx * (0.5 * a + 0.5 * b);
    }
    /// <summary>
    /// Computes how much area is under a linear segment that goes from (lower,a) to (upper,b),
    /// if it is only counted from 'lower' to 'x'.
    /// This is used in the end to better interpolate trapezoids that cover large spans.
    /// </summary>
    internal static double ComputeArea(double lower, double upper, double a, double b, double x)
    {
      // Interpolates the right-hand height at x and takes the trapezoid from lower to x. For lower
      // 0, upper 2, heights 1 and 3 and x = 1, the height at x is 2 and the area is 1 × 1.5 = 1.5.
      var w = x - lower;
      double blend = w / (upper - lower);
      b = (1 - blend) * a + blend * b;

      return ComputeArea(w, a, b);
    }
  }
}
