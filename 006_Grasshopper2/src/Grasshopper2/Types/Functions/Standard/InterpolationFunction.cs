/*
 * Builds a curve through sample points with one of several MathNet.Numerics interpolators, chosen
 * by InterpolationAlgorithm. The constructor copies the samples into parallel x and y arrays
 * sorted by x and prepares the interpolator once. Only for the Bulirsch–Stoer and equidistant
 * polynomial schemes does it also scan the result for poles. Spline algorithms are limited to the
 * sampled x range and give NaN outside it, while the others extrapolate. Only samples and
 * algorithm are written, and loading runs the same constructor to rebuild the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Interpolation;
using Rhino;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Graphing;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-3D08-4B4E-83B6-6168413571D9")]
  public sealed class InterpolationFunction : FunctionWithCaching
  {
    static readonly Nomen _nomen = new("Interpolation", "An interpolation through various samples.", "Functions", "Piecewise", 0, Rank.Important);

    readonly double[] _x;
    readonly double[] _y;
    readonly Pole[] _poles;
    readonly IInterpolation _interpolation;

    /// <summary>
    /// Returns Hermite slopes for a monotone cubic. Interior slopes are a weighted harmonic mean of
    /// the neighbouring divided differences, or zero at sign changes and flat intervals, and the
    /// two ends use a one-sided three-point formula. The input needs at least two samples, and x is
    /// modified in place.
    /// </summary>
    public static double[] ComputeMonotoneCubicDerivatives(double[] x, double[] y)
    {
      // X values must be not only sorted, but STRICTLY sorted.

      var numIntervals = x.Length - 1;

      // Each x is pushed to at least 5 ulps and 1e-16 past its predecessor, so every width h is
      // positive; e.g. {0, 0, 1} becomes {0, 1e-16, 1}.
      for (var i = 1; i < x.Length; i++)
      {
        var next = x[i - 1].Next(5); // ulps
        var small = x[i - 1] + 1e-16; // absolutely
        var nnext = Math.Max(next, small);

        if (x[i] < nnext)
          x[i] = nnext;
      }

      var h = new double[numIntervals]; // Interval widths
      for (var i = 0; i < numIntervals; i++) h[i] = x[i + 1] - x[i];
      var dy = new double[numIntervals]; // Value differences
      for (var i = 0; i < numIntervals; i++) dy[i] = y[i + 1] - y[i];
      var delta = new double[numIntervals]; // First divided differences
      for (var i = 0; i < numIntervals; i++) delta[i] = (dy[i] / h[i]);
      var derivatives = new double[x.Length]; // Slopes
      derivatives[0] = delta[0]; //Initial boundary condition.
      derivatives[numIntervals] = delta[numIntervals - 1]; //Final boundary condition.
      for (var i = 1; i < numIntervals; i++)
      {
        // A local extremum or a flat interval gets slope 0, so the curve cannot overshoot there.
        if (Math.Sign(delta[i - 1]) != Math.Sign(delta[i])) { derivatives[i] = 0; continue; }
        if (delta[i - 1].Equals(0) || delta[i].Equals(0)) { derivatives[i] = 0; continue; }
        var a = 3 * (h[i - 1] + h[i]);
        var w1 = (2 * h[i] + h[i - 1]) / delta[i - 1];
        var w2 = (2 * h[i - 1] + h[i]) / delta[i];
        // E.g. h = 1, 1 and delta = 1, 3 give a = 6, w1 = 3 and w2 = 1, so the slope is 6/4 = 1.5.
        derivatives[i] = (a * (1) / (w1 + w2));
      }

      // one sided three points formula
      // https://en.wikipedia.org/wiki/Numerical_differentiation#Finite_difference_formulae

      derivatives[0] = 3 * dy[numIntervals - numIntervals] / (2 * h[numIntervals - numIntervals]) - 0.5 * derivatives[1];
      derivatives[numIntervals] = 3 * dy[numIntervals - 1] / (2 * h[numIntervals - 1]) - 0.5 * derivatives[numIntervals - 1];

      return derivatives;
    }

    public InterpolationFunction() : this(InterpolationAlgorithm.Cubic, new Point2d[]
    {
      new Point2d(0.0, 0.0), new Point2d(1.0, 1.0), new Point2d(2.0, 0.5), new Point2d(3.0, 1.0)
    }) { }

    public InterpolationFunction(InterpolationAlgorithm algorithm, IEnumerable<Point2d> points) : base(_nomen)
    {
      Algorithm = algorithm;

      // The bounds start at opposite extremes so the first sample sets both; with no samples,
      // MinimumX stays above MaximumX.
      MinimumX = double.MaxValue;
      MaximumX = double.MinValue;

      var ps = points.ToArray();
      _x = new double[ps.Length];
      _y = new double[ps.Length];
      for (var i = 0; i < ps.Length; i++)
      {
        _x[i] = ps[i].X;
        _y[i] = ps[i].Y;
        MinimumX = Math.Min(MinimumX, _x[i]);
        MaximumX = Math.Max(MaximumX, _x[i]);
      }

      // Sorts x and carries each y along with its x, as the *Sorted interpolators require.
      Array.Sort(_x, _y);

      switch (algorithm)
      {
        case InterpolationAlgorithm.NearestNeighbour:
          _interpolation = NearestInterpolation.Interpolate(_x, _y);
          break;

        case InterpolationAlgorithm.Linear:
          _interpolation = LinearSpline.InterpolateSorted(_x, _y);
          break;

        case InterpolationAlgorithm.LogLinear:
          // LogLinear needs positive values, so y is clamped to at least 1e-12; Samples and Store
          // then return the clamped values.
          for (var i = 0; i < _y.Length; i++)
            _y[i] = Math.Max(_y[i], 1e-12);
          _interpolation = LogLinear.InterpolateSorted(_x, _y);
          break;

        case InterpolationAlgorithm.Cubic:
          _interpolation = CubicSpline.InterpolateNaturalSorted(_x, _y);
          break;

        case InterpolationAlgorithm.CubicMonotone:
          // The slope helper nudges _x in place, so the spline and later Samples see the nudged x
          // values.
          _interpolation = CubicSpline.InterpolateHermiteSorted(_x, _y, ComputeMonotoneCubicDerivatives(_x, _y));
          break;

        case InterpolationAlgorithm.Akima:
          // Akima is used only with five or more samples; fewer fall back to a natural cubic
          // spline.
          if (_x.Length < 5)
            _interpolation = CubicSpline.InterpolateNaturalSorted(_x, _y);
          else
            _interpolation = CubicSpline.InterpolateAkimaSorted(_x, _y);
          break;

        case InterpolationAlgorithm.BulirschStoer:
          // The adjustments work on a copy, so _y keeps its values. Each y inside a band around an
          // earlier value is snapped to the nearer band edge, and then a band of ±max(1e-6, 64
          // ulps) is added around it. E.g. for 1.0 then 1.0000001, the second value lies 1.1e-6
          // from 0.999999 but 0.9e-6 from 1.000001, so it becomes 1.000001.
          var sampleYs = _y.Duplicate();
          var holes = Region1.Empty;
          for (var i = 0; i < sampleYs.Length; i++)
          {
            var y = sampleYs[i];
            var idx = holes.FindInterval(y);
            if (idx >= 0) // If we found a hole, we close by bumping the result to one of the neighbouring values.
            {
              holes.IntervalBoundaries(idx, out var y0, out var y1);
              y = y - y0 < y1 - y ? y0 : y1;
              sampleYs[i] = y;
            }
            var h0 = Math.Min(y - 1e-6, y.Prev(64));
            var h1 = Math.Max(y + 1e-6, y.Next(64));
            holes += new Region1(h0, h1);
          }

          _interpolation = BulirschStoerRationalInterpolation.InterpolateSorted(_x, sampleYs);
          break;

        case InterpolationAlgorithm.EquidistantPolynomial:
          _interpolation = Barycentric.InterpolatePolynomialEquidistantSorted(_x, _y);
          break;

        case InterpolationAlgorithm.FloaterHormann:
          _interpolation = Barycentric.InterpolateRationalFloaterHormannSorted(_x, _y);
          break;

        case InterpolationAlgorithm.NevillePolynomial:
          _interpolation = NevillePolynomialInterpolation.InterpolateSorted(_x, _y);
          break;
      }

      // This runs after _interpolation is set, because the pole search evaluates this function; an
      // empty result becomes null, so Poles returns null.
      _poles = ConstructPoles(algorithm, _y, _x);
      if (_poles.IsNullOrEmpty())
        _poles = null;
    }

    Pole[] ConstructPoles(InterpolationAlgorithm algorithm, double[] y, double[] x)
    {
      if (algorithm != InterpolationAlgorithm.BulirschStoer
          && algorithm != InterpolationAlgorithm.EquidistantPolynomial)
      {
        return null;
      }

      var rx0 = x.First();
      var rx1 = x.Last();

      // The scan widens the x range by its full width on each side and the y range by a quarter;
      // e.g. x 0–3, y 0–1 and four samples give x −3 to 6, y −0.25 to 1.25 and resolution 2000.
      var margin = rx1 - rx0;
      rx0 -= margin;
      rx1 += margin;

      var ry0 = y.Lowest();
      var ry1 = y.Highest();
      var range = ry1 - ry0;
      ry0 -= 0.25 * range;
      ry1 += 0.25 * range;

      var resolution = x.Length * 500;
      return Pole.TryFindPoles(this, rx0, rx1, ry0, ry1, resolution).ToArray();
    }

    public override void Store(IWriter writer)
    {
      var ps = new Point2d[_x.Length];
      for (var i = 0; i < ps.Length; i++) ps[i] = new(_x[i], _y[i]);
      writer.Point2dArray("Samples", ps);
      writer.Integer32("Algorithm", (int)Algorithm);
    }

    /// <summary>
    /// Reading rebuilds through the main constructor, so the interpolator and poles are recomputed
    /// from the stored samples.
    /// </summary>
    public InterpolationFunction(IReader reader) : this
    (
      (InterpolationAlgorithm)reader.Integer32("Algorithm"),
      IoExtensionMethods.Point2dArray(reader, "Samples")
    ) { }

    public InterpolationAlgorithm Algorithm { get; }

    public double MinimumX { get; }

    public double MaximumX { get; }

    public bool IsLimited
    {
      get
      {
        switch (Algorithm)
        {
          case InterpolationAlgorithm.Cubic:
          case InterpolationAlgorithm.CubicMonotone:
          case InterpolationAlgorithm.Akima:
            return true;
        }

        return false;
      }
    }

    public override FunctionUi Ui => new InterpolationFunctionUi(this);

    public Point2d[] Samples
    {
      get
      {
        var samples = new Point2d[_x.Length];
        for (var i = 0; i < _x.Length; i++)
          samples[i] = new(_x[i], _y[i]);
        return samples;
      }
    }

    public override double Y(double x)
    {
      // Outside the sampled range only limited algorithms return NaN; the others extrapolate.
      if (x < MinimumX || x > MaximumX)
      {
        if (IsLimited)
          return double.NaN;
      }

      var result = _interpolation.Interpolate(x);

      // A NaN from the rational interpolator is replaced by a blend of nearby samples.
      if (Algorithm == InterpolationAlgorithm.BulirschStoer && double.IsNaN(result))
        result = BulirschStoerFuzzySample(x);

      return result;
    }

    // In the neighbourhood of a Rational Interpolation instability or pole, attempt to divine a reasonable adjacent sample.
    double BulirschStoerFuzzySample(double x)
    {
      // Widen the neighbourhood around x until both adjacent samples are valid, then blend linearly between them.
      for (var i = 1; i < 16; i++)
      {
        // Offsets grow as i² ulps, from 1 up to 225, until both neighbouring samples are non-NaN.
        var d0 = x.Prev(i * i);
        var d1 = x.Next(i * i);
        var a0 = _interpolation.Interpolate(d0);
        var a1 = _interpolation.Interpolate(d1);

        if (double.IsNaN(a0) || double.IsNaN(a1))
          continue;

        var dy = Math.Abs(a1 - a0);
        var dx = 10 * d1 - d0;
        if (dy > dx) // Too large a gap, assume a pole was encountered.
          return double.NaN;

        var t = (x - d0) / (d1 - d0);
        var u = (1 - t) * a0 + t * a1;

        return u;
      }

      return double.NaN;
    }

    public override double Integrate(double x0, double x1)
    {
      // The bounds are put in order first, so swapped bounds integrate over the same interval.
      Maths.Sort(ref x0, ref x1);

      if (x0 < MinimumX || x0 > MaximumX || x1 < MinimumX || x1 > MaximumX)
      {
        if (IsLimited)
          return double.NaN;
      }

      if (_interpolation.SupportsIntegration)
        return _interpolation.Integrate(x0, x1);

      return base.Integrate(x0, x1);
    }

    public override Interval[] Holes(double x0, double x1)
    {
      if (!IsLimited)
        return null;

      // For limited algorithms everything outside the sample range is a hole, whatever x0 and x1
      // are.
      return new Interval[]
      {
        new(double.MinValue, MinimumX),
        new(MaximumX, double.MaxValue)
      };
    }

    public override Pole[] Poles(double x0, double x1) => _poles;

    public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
    {
      // Samples builds a new array on each access; its first and last entries give the sorted x
      // range.
      x0 = Samples[0].X;
      x1 = Samples.Last().X;

      AutoCoDomain(x0, x1, out y0, out y1, 100);
    }
  }
}
