/*
 * Builds and renders plots of one or more real functions over shared x and y ranges. Factory
 * methods assemble a bundle for a named elementary or special function, or for a probability
 * distribution's density and cumulative curves, choosing axis ranges, tick labels and per-function
 * domains. The animation factory builds many such bundles while sweeping one parameter, then
 * forces them all onto a common range. Functions must be added after X is set, because Add gives a
 * function without domains a copy of the current X. Drawing shrinks the target rectangle to make
 * room for tick labels, lays an OrthoGrid over X and Y, and then draws markers, curves and a
 * border in that order.
 */
namespace Grasshopper2.UI.Graphing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using global::Eto.Drawing;

    using Grasshopper2.Eto.Drawing;
    using Grasshopper2.Extensions;
    using Grasshopper2.Types.Functions.Standard;
    using Grasshopper2.Types.Random;
    using Grasshopper2.UI.Grid;

    using Rhino.Geometry;

  using Colors = global::Eto.Drawing.Colors;
  using RectangleF = global::Eto.Drawing.RectangleF;

  /// <summary>
  /// A bundle of functions to display and their associate parametric domain.
  /// </summary>
  public sealed class FxBundle
  {
    public static FxBundle CreateStandardPdfCdf(DistributionType distribution)
    {
      // Each distribution family gets one fixed, representative parameter set and goes through the
      // matching continuous or discrete overload. Enum values without a case yield null, so
      // callers must handle a null bundle.
      switch (distribution)
      {
        case DistributionType.Bernoulli: return CreateStandardPdfCdf(DiscreteDistribution.CreateBernoulli(0.3));
        case DistributionType.Beta: return CreateStandardPdfCdf(ContinuousDistribution.CreateBeta(0.5, 0.5));
        case DistributionType.Binomial: return CreateStandardPdfCdf(DiscreteDistribution.CreateBinomial(0.7, 12));
        case DistributionType.Cauchy: return CreateStandardPdfCdf(ContinuousDistribution.CreateCauchy(2, 0.5));
        case DistributionType.Chi: return CreateStandardPdfCdf(ContinuousDistribution.CreateChi(2));
        case DistributionType.ChiSquare: return CreateStandardPdfCdf(ContinuousDistribution.CreateChiSquare(3));
        // ConwayMaxwell, Geometric and Poisson pass an explicit 0..16 x-range, and Zipf passes
        // 0..10. Without it, the range would come from the distribution's Minimum and Maximum and
        // could reach up to 1000 steps above the start.
        case DistributionType.ConwayMaxwell: return CreateStandardPdfCdf(DiscreteDistribution.CreateConwayMaxwell(3, 1.1), 0, 16);
        case DistributionType.Erlang: return CreateStandardPdfCdf(ContinuousDistribution.CreateErlang(3, 0.5));
        case DistributionType.FoldedNormal: return CreateStandardPdfCdf(ContinuousDistribution.CreateFoldedNormal(1, 0.5));
        case DistributionType.Gamma: return CreateStandardPdfCdf(ContinuousDistribution.CreateGamma(9, 2));
        case DistributionType.Geometric: return CreateStandardPdfCdf(DiscreteDistribution.CreateGeometric(0.5), 0, 16);
        case DistributionType.Gompertz: return CreateStandardPdfCdf(ContinuousDistribution.CreateGompertz(0.1, 1));
        case DistributionType.HyperGeometric: return CreateStandardPdfCdf(DiscreteDistribution.CreateHyperGeometric(50, 20, 20));
        case DistributionType.IrwinHall: return CreateStandardPdfCdf(ContinuousDistribution.CreateIrwinHall(3));
        case DistributionType.Laplace: return CreateStandardPdfCdf(ContinuousDistribution.CreateLaplace(1, 0.5));
        case DistributionType.LogNormal: return CreateStandardPdfCdf(ContinuousDistribution.CreateLogNormal(0.1, 0.5));
        case DistributionType.Normal: return CreateStandardPdfCdf(ContinuousDistribution.CreateNormal(0, 0.5));
        case DistributionType.Pareto: return CreateStandardPdfCdf(ContinuousDistribution.CreatePareto(1.8, 1));
        case DistributionType.Poisson: return CreateStandardPdfCdf(DiscreteDistribution.CreatePoisson(4), 0, 16);
        case DistributionType.Rayleigh: return CreateStandardPdfCdf(ContinuousDistribution.CreateRayleigh(1));
        case DistributionType.StudentT: return CreateStandardPdfCdf(ContinuousDistribution.CreateStudentT(0, 1, 1));
        case DistributionType.Triangular: return CreateStandardPdfCdf(ContinuousDistribution.CreateTriangular(-1.25, 0.25, 0.75));
        case DistributionType.Uniform: return CreateStandardPdfCdf(ContinuousDistribution.CreateUniform(-0.75, 0.75));
        case DistributionType.UniformDiscreet: return CreateStandardPdfCdf(DiscreteDistribution.CreateUniform(1, 6));
        case DistributionType.UPower: return CreateStandardPdfCdf(ContinuousDistribution.CreateUPower(-4, 4, 2));
        case DistributionType.Weibull: return CreateStandardPdfCdf(ContinuousDistribution.CreateWeibull(1.5, 1));
        case DistributionType.Wigner: return CreateStandardPdfCdf(ContinuousDistribution.CreateWignerSemiCircle(-0.75, 0.75));
        case DistributionType.Zipf: return CreateStandardPdfCdf(DiscreteDistribution.CreateZipf(1, 14), 0, 10);
        default: return null;
      }
    }

    /// <summary>
    /// Builds a sequence of frames illustrating a distribution family by
    /// sweeping a representative shape parameter. The x/y ranges are unified
    /// across all frames after generation so they render with consistent sizing.
    /// Returns a <c>null</c> frame array for distributions that are not swept.
    /// </summary>
    internal static (FxBundle[], int) CreateStandardPdfCdfAnimation(DistributionType distribution)
    {
      // Returns the frames together with a second integer. It is 100 for the 50-step continuous
      // sweeps and 400 for the per-integer sweeps. For any type not listed, the frame array is
      // null and the integer is 0. Each lambda rebuilds the bundle through the same
      // CreateStandardPdfCdf overloads as the static preview, with one argument replaced by the
      // swept value.
      switch (distribution)
      {
        // Continuous shape sweeps.
        case DistributionType.Bernoulli: return (SweepContinuous(50, 0.1, 0.6, (p) => CreateStandardPdfCdf(DiscreteDistribution.CreateBernoulli(p))), 100);
        // Beta, for instance, sweeps its first shape argument from 0.1 to 0.4 over 50 frames while
        // the second stays 0.5. Frame 0 uses 0.1 and frame 49 uses 0.4.
        case DistributionType.Beta: return (SweepContinuous(50, 0.1, 0.4, (a) => CreateStandardPdfCdf(ContinuousDistribution.CreateBeta(a, 0.5))), 100);
        case DistributionType.Binomial: return (SweepContinuous(50, 0.1, 0.9, (p) => CreateStandardPdfCdf(DiscreteDistribution.CreateBinomial(p, 12))), 100);
        case DistributionType.Cauchy: return (SweepContinuous(50, 0.2, 0.8, (s) => CreateStandardPdfCdf(ContinuousDistribution.CreateCauchy(2, s))), 100);
        case DistributionType.Chi: return (SweepContinuous(50, 1.0, 3.0, (d) => CreateStandardPdfCdf(ContinuousDistribution.CreateChi(d))), 100);
        case DistributionType.ChiSquare: return (SweepContinuous(50, 2.0, 4.0, (d) => CreateStandardPdfCdf(ContinuousDistribution.CreateChiSquare(d))), 100);
        case DistributionType.ConwayMaxwell: return (SweepContinuous(50, 0.5, 2.0, (nu) => CreateStandardPdfCdf(DiscreteDistribution.CreateConwayMaxwell(3, nu), 0, 16)), 100);
        case DistributionType.FoldedNormal: return (SweepContinuous(50, 0.2, 0.8, (d) => CreateStandardPdfCdf(ContinuousDistribution.CreateFoldedNormal(1, d))), 100);
        case DistributionType.Gamma: return (SweepContinuous(50, 5.0, 15.0, (s) => CreateStandardPdfCdf(ContinuousDistribution.CreateGamma(s, 2))), 100);
        case DistributionType.Geometric: return (SweepContinuous(50, 0.2, 0.8, (p) => CreateStandardPdfCdf(DiscreteDistribution.CreateGeometric(p), 0, 16)), 100);
        case DistributionType.Gompertz: return (SweepContinuous(50, 0.02, 0.2, (s) => CreateStandardPdfCdf(ContinuousDistribution.CreateGompertz(s, 1))), 100);
        case DistributionType.Laplace: return (SweepContinuous(50, 0.3, 0.9, (s) => CreateStandardPdfCdf(ContinuousDistribution.CreateLaplace(1, s))), 100);
        case DistributionType.LogNormal: return (SweepContinuous(50, 0.2, 0.8, (s) => CreateStandardPdfCdf(ContinuousDistribution.CreateLogNormal(0.1, s))), 100);
        case DistributionType.Normal: return (SweepContinuous(50, 0.2, 0.8, (d) => CreateStandardPdfCdf(ContinuousDistribution.CreateNormal(0, d))), 100);
        case DistributionType.Pareto: return (SweepContinuous(50, 1.0, 3.0, (s) => CreateStandardPdfCdf(ContinuousDistribution.CreatePareto(s, 1))), 100);
        case DistributionType.Poisson: return (SweepContinuous(50, 1.0, 5.0, (l) => CreateStandardPdfCdf(DiscreteDistribution.CreatePoisson(l), 0, 16)), 100);
        case DistributionType.Rayleigh: return (SweepContinuous(50, 0.4, 2.0, (s) => CreateStandardPdfCdf(ContinuousDistribution.CreateRayleigh(s))), 100);
        case DistributionType.StudentT: return (SweepContinuous(50, 0.2, 2.0, (d) => CreateStandardPdfCdf(ContinuousDistribution.CreateStudentT(0, 1, d))), 100);
        case DistributionType.Triangular: return (SweepContinuous(50, -0.5, 0.5, (m) => CreateStandardPdfCdf(ContinuousDistribution.CreateTriangular(-1.25, m, 0.75))), 100);
        case DistributionType.Uniform: return (SweepContinuous(50, 0.2, 1.0, (w) => CreateStandardPdfCdf(ContinuousDistribution.CreateUniform(-w, w))), 100);
        case DistributionType.Weibull: return (SweepContinuous(50, 1.0, 3.0, (s) => CreateStandardPdfCdf(ContinuousDistribution.CreateWeibull(s, 1))), 100);
        case DistributionType.Wigner: return (SweepContinuous(50, 0.6, 0.9, (w) => CreateStandardPdfCdf(ContinuousDistribution.CreateWignerSemiCircle(-w, w))), 100);
        case DistributionType.Zipf: return (SweepContinuous(50, 0.2, 2.0, (s) => CreateStandardPdfCdf(DiscreteDistribution.CreateZipf(s, 14), 0, 10)), 100);

        // Integer (discrete) count sweeps.
        case DistributionType.Erlang: return (SweepInteger(1, 12, (k) => CreateStandardPdfCdf(ContinuousDistribution.CreateErlang(k, 0.5))), 400);
        // Integer sweeps produce one frame per value in the inclusive range. Erlang and IrwinHall
        // with 1..12 give 12 frames, and HyperGeometric with 5..25 gives 21.
        case DistributionType.HyperGeometric: return (SweepInteger(5, 25, (d) => CreateStandardPdfCdf(DiscreteDistribution.CreateHyperGeometric(50, 20, d))), 400);
        case DistributionType.IrwinHall: return (SweepInteger(1, 12, (v) => CreateStandardPdfCdf(ContinuousDistribution.CreateIrwinHall(v))), 400);
        case DistributionType.UniformDiscreet: return (SweepInteger(2, 15, (u) => CreateStandardPdfCdf(DiscreteDistribution.CreateUniform(1, u))), 400);
        case DistributionType.UPower: return (SweepInteger(1, 10, (p) => CreateStandardPdfCdf(ContinuousDistribution.CreateUPower(0, 1, p))), 400);

        default: return (null, 0);
      }
    }

    /// <summary>
    /// Build <paramref name="steps"/> frames by stepping a continuous parameter from
    /// <paramref name="lower"/> to <paramref name="upper"/> inclusive, then normalise
    /// every frame onto a single shared X/Y range so the frames maintain
    /// consistent geometry across the sweep.
    /// </summary>
    private static FxBundle[] SweepContinuous(int steps, double lower, double upper, Func<double, FxBundle> factory)
    {
      // The array length is exactly steps. A steps of 0 yields an empty array, and UnifyAxes then
      // returns at once because no ranges were collected.
      FxBundle[] frames = new FxBundle[steps];
      for (int i = 0; i < steps; i++)
      {
        // t runs from 0 to 1 inclusive, so both end values are reached. For 50 steps from 0.1 to
        // 0.6, frame 1 gets 0.1 + 0.5/49 ≈ 0.1102. A single step uses the midpoint so there is no
        // division by zero.
        double t = steps == 1 ? 0.5 : i / (double)(steps - 1);
        double v = lower + (upper - lower) * t;
        frames[i] = factory(v);
      }
      // Axes are unified only after every frame exists, because the shared range depends on all of
      // them.
      UnifyAxes(frames);
      return frames;
    }

    /// <summary>
    /// Build one frame per integer in <c>[lower, upper]</c> and normalise axes across
    /// frames the same way as <see cref="SweepContinuous"/>.
    /// </summary>
    private static FxBundle[] SweepInteger(int lower, int upper, Func<int, FxBundle> factory)
    {
      // Both ends are inclusive, so 2..15 gives 14 frames. upper must be at least lower - 1, since
      // a negative count makes the array allocation throw.
      int count = upper - lower + 1;
      FxBundle[] frames = new FxBundle[count];
      for (int i = 0; i < count; i++)
        frames[i] = factory(lower + i);
      UnifyAxes(frames);
      return frames;
    }

    /// <summary>
    /// Stamp a single shared X/Y range onto every non-null frame so they render with
    /// identical geometry. Each frame's function domains are also reset to the shared
    /// X range so the curve actually fills the window.
    /// </summary>
    private static void UnifyAxes(FxBundle[] frames)
    {
      // Gather per-frame finite ranges. Ranges whose span is far larger than the
      // median span are dropped by RobustUnion so that a few extreme frames do not
      // drag the shared range to enormity.
      List<(double min, double max)> xs = new List<(double, double)>();
      List<(double min, double max)> ys = new List<(double, double)>();
      foreach (FxBundle f in frames)
      {
        // Null entries are skipped here and again in the writing loop below.
        if (f == null) continue;
        // Only ranges with finite ends and a strictly positive span are collected, so NaN,
        // infinite or inverted ranges never enter the union.
        if (IsFinite(f.X.Item1) && IsFinite(f.X.Item2) && f.X.Item2 > f.X.Item1) xs.Add(f.X);
        if (IsFinite(f.Y.Item1) && IsFinite(f.Y.Item2) && f.Y.Item2 > f.Y.Item1) ys.Add(f.Y);
      }
      // If either axis has no usable range, the frames are left exactly as built; the other axis
      // is not updated either.
      if (xs.Count == 0 || ys.Count == 0) return;

      (double xMin, double xMax) = RobustUnion(xs);
      (double yMin, double yMax) = RobustUnion(ys);

      foreach (FxBundle f in frames)
      {
        if (f == null) continue;
        // Every frame gets the same tuple values. The tuples are value types, so a later change to
        // one frame's X does not affect the others.
        f.X = (xMin, xMax);
        f.Y = (yMin, yMax);
        foreach (Fx fn in f.Functions)
        {
          // Each function's domain coincides with the shared X range.
          fn.Domains.Clear();
          fn.Domains.Add((xMin, xMax));
        }
      }
    }

    /// <summary>
    /// Drop the most extreme intervals (by span) before taking the union. The cutoff
    /// is the median span times four — an interval whose span exceeds that is treated as
    /// an outlier and excluded. The retained intervals are then unioned.
    /// </summary>
    private static (double min, double max) RobustUnion(List<(double min, double max)> intervals)
    {
      // Precondition: intervals is non-empty, which UnifyAxes ensures. An empty list would make
      // the median lookup fail.
      List<double> spans = new List<double>(intervals.Count);
      foreach ((double min, double max) in intervals) spans.Add(max - min);
      spans.Sort();
      // The median is the element at Count/2 of the sorted spans, which is the upper middle for
      // even counts. Example: spans 1, 2, 3 and 100 give median 3 and cutoff 12, so the interval
      // of span 100 is left out of the union.
      double medianSpan = spans[spans.Count / 2];
      double cutoff = medianSpan * 4.0;

      // Start from the empty interval so the first kept interval sets both ends.
      double min2 = double.PositiveInfinity;
      double max2 = double.NegativeInfinity;
      foreach ((double a, double b) in intervals)
      {
        if ((b - a) > cutoff) continue;
        min2 = Math.Min(min2, a);
        max2 = Math.Max(max2, b);
      }
      // Fallback: everything got filtered out (degenerate input) — use the unfiltered union.
      if (min2 >= max2)
      {
        // The second pass folds every interval into whatever the first pass kept. When nothing was
        // kept, the ends are still plus and minus infinity, so this yields the plain union of all
        // intervals.
        foreach ((double a, double b) in intervals)
        {
          min2 = Math.Min(min2, a);
          max2 = Math.Max(max2, b);
        }
      }
      return (min2, max2);
    }

    /// <summary>
    /// Finite means "not NaN and not ±Infinity".
    /// </summary>
    private static bool IsFinite(double value) => !(double.IsNaN(value) || double.IsInfinity(value));

    public static FxBundle CreateStandardPdfCdf(ContinuousDistribution distribution)
    {
      double min = distribution.Minimum; // Lower bound of typical sampling value values
      double max = distribution.Maximum; // Upper bound of typical sampling value values

      // Find a good typical x
      double typical = distribution.Mean;
      // typical anchors the tail search below. It is Mean first, then Median, then Mode, and
      // finally 0 brought into [min, max] when all three are NaN.
      if (double.IsNaN(typical)) typical = distribution.Median;
      if (double.IsNaN(typical)) typical = distribution.Mode;
      if (double.IsNaN(typical)) typical = 0.0.Clip(min, max);

      // Try to find a good x-range for unbounded distributions.
      if (min <= -1e12)
      {
        // A lower bound at or below -1e12 is treated as unbounded. It is replaced by the value
        // Maths.FindMonotoneY returns for the CDF at level 0.05, starting from typical.
        min = Maths.FindMonotoneY(distribution.CumulativeAt, typical, 0.05);
        // The new bound is rounded outward: to a tenth when its size is below 1, otherwise to a
        // whole number. For example, -0.437 becomes 0.1 * floor(-4.37) = -0.5, and -2.3 becomes
        // -3.
        min = Math.Abs(min) < 1.0 ? 0.1 * Math.Floor(10.0 * min) : Math.Floor(min);
      }
      if (max >= 1e12)
      {
        // The same is done for an upper bound at or above 1e12, using level 0.95.
        max = Maths.FindMonotoneY(distribution.CumulativeAt, typical, 0.95);
        // This bound is rounded up instead, so 0.437 becomes 0.5 and 2.3 becomes 3.
        max = Math.Abs(max) < 1.0 ? 0.1 * Math.Ceiling(10.0 * max) : Math.Ceiling(max);
      }


      // Probe for local maximum (and max values)
      Maths.MaximumSearch<double> search = new Maths.MaximumSearch<double>((0.0, 5.0), 1.1, 1.1);
      // 256 evenly spaced density samples feed the search. t stops at 255/256, so max itself is
      // not sampled. The search result, cast to double, becomes the top of the Y range.
      for (int i = 0; i < 256; i++)
      {
        double t = i / 256.0;
        double x = (1.0 - t) * min + t * max;
        double y = distribution.ProbabilityAt(x);
        search.Consider(y, y);
      }


      // Inflate domain slightly
      double margin = (max - min) * 0.1;
      // Ten percent padding is added on each side, so min 0 and max 10 give -1 and 11 before
      // clipping.
      double xMin = min - margin;
      double xMax = max + margin;

      // clip the expanded domain to the actual distribution limits (so they don't show
      // as sloped lines just before the min/max)
      xMin = Math.Max(xMin, distribution.Minimum);
      // Clipping uses the original Minimum and Maximum. A support bounded at 0 keeps xMin at 0,
      // while an unbounded side keeps its padding because ±1e12 never cuts in.
      xMax = Math.Min(xMax, distribution.Maximum);

      // =========================================
      // Configure the Bundle (to be returned).

      FxBundle bundle = new FxBundle
      {
        X = (xMin, xMax),
        Y = (-0.1, (double)search),
      };
      // Labels use the unpadded min and max, so the tick marks sit inside the padded view. The
      // doubles convert implicitly to FxLabel.
      bundle.XLabels.Add(min);
      bundle.XLabels.Add(max);
      bundle.XLabels.Add(new FxLabel(distribution.Mean, "mean"));
      bundle.XLabels.Add(new FxLabel(distribution.Median, "median"));

      // =========================================
      // Creating the actual Functions to show

      PenState pdfs = new PenState(distribution.Type.ToColour(), 2.0f);
      // The PDF takes the colour of the distribution type, and the CDF a fixed dim grey pen with
      // further pen arguments.
      PenState cdfs = new PenState(Colors.DimGray, 2.0f, 2.0f, 2.0f);

      // The lambdas capture the distribution, so every later Map call, including after UnifyAxes,
      // evaluates it live.
      Fx cdf = new Fx((x) => distribution.CumulativeAt(x), cdfs) { Filled = true };
      Fx pdf = new Fx((x) => distribution.ProbabilityAt(x), pdfs);

      // X is already set, so Add gives each function the padded X range if it has no domains. The
      // CDF is added first; since DrawFunctions draws in list order, the PDF line lands on top of
      // the filled CDF.
      bundle.Add(cdf);
      bundle.Add(pdf);
      return bundle;
    }


    public static FxBundle CreateStandardPdfCdf(DiscreteDistribution distribution)
    {
      // The lower end is at least -100. The upper end, after conversion to int, is kept between
      // xMin+1 and xMin+1000, so a support starting at 0 with a very large Maximum is shown as
      // 0..1000.
      int xMin = Math.Max(-100, distribution.Minimum);                                // Lower bound of typical sampling value values
      int xMax = ((int)distribution.Maximum).Clip(xMin + 1, xMin + 1000);    // Upper bound of typical sampling

      return CreateStandardPdfCdf(distribution, xMin, xMax);
    }

    public static FxBundle CreateStandardPdfCdf(DiscreteDistribution distribution, int xMin, int xMax)
    {
      // Convert distribution into a double->double functions
      double CDF(double x)
      {
        // x is rounded to the nearest integer with Math.Round's default round-half-to-even. So 2.6
        // maps to 3, 2.5 maps to 2 and 3.5 maps to 4, and the curve becomes a staircase.
        int n = (int)Math.Round(x);
        if (n < distribution.Minimum) return 0.0;
        // Outside the support the CDF is 0 below and 1 above, so the filled area stays level at 1
        // past Maximum.
        if (n > distribution.Maximum) return 1.0;
        return distribution.CumulativeAt(n);
      }

      double PDF(double x)
      {
        int n = (int)Math.Round(x);
        if (n < distribution.Minimum) return 0.0;
        // The mass function is 0 on both sides of the support.
        if (n > distribution.Maximum) return 0.0;
        return distribution.ProbabilityAt(n);
      }


      // Probe for max y-value across X-range.
      Maths.MaximumSearch<double> search = new Maths.MaximumSearch<double>();
      // Only integers inside both the requested range and the support are probed. If the two do
      // not overlap, nothing is considered.
      for (int n = Math.Max(xMin, distribution.Minimum); n <= Math.Min(xMax, distribution.Maximum); n += 1)
      {
        double y = distribution.ProbabilityAt(n);
        search.Consider(y, y);
      }


      // Inflate domain and range slightly
      int margin = Math.Max(2, (xMax - xMin) / 40);
      // The margin is span/40 in integer division, but at least 2. A range of 0..16 gives 16/40 =
      // 0 and so 2; 0..1000 gives 25.
      int xMin2 = xMin - margin;
      int xMax2 = xMax + margin;

      // =========================================
      // Configure the Bundle (to be returned).

      FxBundle bundle = new FxBundle()
      {
        X = (xMin2, xMax2),
        Y = (-0.05, Math.Max(1.00, search.Instance) * 1.05),
      };
      // Above, the Y top is Math.Max(1, largest probed mass) times 1.05, which keeps room for the
      // CDF's top value of 1. The labels mark the unpadded range ends plus Mode and Median.
      bundle.XLabels.Add(xMin);
      bundle.XLabels.Add(xMax);
      bundle.XLabels.Add(distribution.Mode);
      bundle.XLabels.Add(distribution.Median);

      // =========================================
      // Creating the actual Functions to show

      PenState pdfs = new PenState(distribution.Type.ToColour(), 2.0f);
      PenState cdfs = new PenState(Colors.DimGray, 2.0f, 2.0f, 2.0f);

      // CDF and PDF are the local wrappers, so the plotting code can call them with any double.
      Fx cdf = new Fx(CDF, cdfs) { Filled = true };
      Fx pdf = new Fx(PDF, pdfs);

      bundle.Add(cdf);
      bundle.Add(pdf);
      return bundle;
    }


    public static FxBundle CreateStandardFunction(string name)
    {
      FxBundle bundle = new FxBundle();

      // Matching ignores case through ToLowerInvariant, and a name with no case returns null. name
      // must not be null.
      switch (name.ToLowerInvariant())
      {
        case "sin":
          // In each case X and Y are set before AddFx. An AddFx call without domains goes through
          // Add, which copies the current X into the function's domain.
          bundle.X = (-2, 8);
          bundle.Y = (-1.5, 1.5);
          bundle.AddFx(Maths.Sin);
          bundle.AddXLabels(0, Maths.HalfPi, Math.PI, 1.5 * Math.PI, 2 * Math.PI);
          bundle.AddYLabels(-1, 0, 1);
          break;

        case "cos":
          bundle.X = (-2, 8);
          bundle.Y = (-1.5, 1.5);
          bundle.AddFx(Maths.Cos);
          bundle.AddXLabels(0, Maths.HalfPi, Math.PI, 1.5 * Math.PI, 2 * Math.PI);
          bundle.AddYLabels(-1, 0, 1);
          break;

        case "tan":
          bundle.X = (-1.8, 8);
          bundle.Y = (-3, 3);
          // Tangent is split into pieces that stop short of its poles at about 1.571, 4.712 and
          // 7.854, so no line jumps across an asymptote.
          bundle.AddFx(Maths.Tan, (-1.3, 1.3), (1.8, 4.5), (+5.0, +7.6));
          bundle.AddXLabels(0, Maths.HalfPi, Math.PI, 1.5 * Math.PI, 2 * Math.PI);
          break;

        case "cot":
          bundle.X = (-2, 8);
          bundle.Y = (-3, 3);
          // The cotangent poles at 0, π ≈ 3.142 and 2π ≈ 6.283 fall in the gaps between these
          // domains.
          bundle.AddFx(Maths.Cot, (-2.0, -0.2), (+0.2, +2.9), (+3.4, +6.0), (+6.5, +8.0));
          bundle.AddXLabels(0, Maths.HalfPi, Math.PI, 1.5 * Math.PI, 2 * Math.PI);
          break;

        case "sec":
          bundle.X = (-3, 8);
          bundle.Y = (-4, 4);
          // The secant poles near ±1.571 and 4.712 lie in the gaps. Cosecant below uses the same
          // approach around 0, π and 2π.
          bundle.AddFx(Maths.Sec, (-3.0, -1.8), (-1.4, +1.4), (+1.8, +4.5), (+4.9, 7.7));
          bundle.AddYLabels(-1, 0, 1);
          bundle.AddXLabels(0, Maths.HalfPi, Math.PI, 1.5 * Math.PI, 2 * Math.PI);
          break;

        case "csc":
          bundle.X = (-3, 9);
          bundle.Y = (-4, 4);
          bundle.AddFx(Maths.Csc, (-3.0, -0.2), (+0.2, +3.0), (+3.3, +6.1), (+6.5, +9.0));
          bundle.AddYLabels(-1, 0, 1);
          bundle.AddXLabels(0, Maths.HalfPi, Math.PI, 1.5 * Math.PI, 2 * Math.PI);
          break;

        case "sinc":
          bundle.X = (-2, 16);
          bundle.Y = (-0.5, 1.2);
          bundle.AddFx(x => Maths.Sinc(x, false));
          bundle.AddXLabels(0, Maths.HalfPi, Math.PI, 1.5 * Math.PI, 2 * Math.PI);
          bundle.AddYLabels(-1, 0, 1);
          break;

        case "asin":
          bundle.X = (-1.5, 1.5);
          bundle.Y = (-2, 2);
          // Inverse sine and inverse cosine are limited to [-1, 1], where they are defined.
          bundle.AddFx(Maths.Asin, (-1.0, 1.0));
          bundle.AddXLabels(-1, 0, 1);
          bundle.AddYLabels(-Maths.HalfPi, 0, Maths.HalfPi);
          break;

        case "acos":
          bundle.X = (-1.5, 1.5);
          bundle.Y = (-0.5, 4);
          bundle.AddFx(Maths.Acos, (-1.0, 1.0));
          bundle.AddXLabels(-1, 0, 1);
          bundle.AddYLabels(0, Math.PI);
          break;

        case "atan":
          bundle.X = (-6, 6);
          bundle.Y = (-2, 2);
          bundle.AddFx(Maths.Atan);
          bundle.AddYLabels(-Maths.HalfPi, 0, Maths.HalfPi);
          break;

        case "acsc":
          bundle.X = (-6, 6);
          bundle.Y = (-2, 2);
          // The domains stop at ±1 because inverse cosecant is only defined for |x| ≥ 1.
          bundle.AddFx(Maths.Acsc, (-6, -1), (1, 6));
          bundle.AddXLabels(-1, 0, 1);
          bundle.AddYLabels(-Maths.HalfPi, 0, Maths.HalfPi);
          break;

        case "asec":
          bundle.X = (-6, 6);
          bundle.Y = (-0.5, 4);
          bundle.AddFx(Maths.Asec, (-6.0, -1.0), (1.0, 6.0));
          bundle.AddXLabels(-1, 0, 1);
          bundle.AddYLabels(0, Maths.HalfPi, Math.PI);
          break;

        case "acot":
          bundle.X = (-6, 6);
          bundle.Y = (-0.5, 4);
          bundle.AddFx(Maths.Acot);
          bundle.AddYLabels(0, Maths.HalfPi, Math.PI);
          break;

        case "sinh":
          bundle.X = (-2, 2);
          bundle.Y = (-4, 4);
          bundle.AddFx(Maths.Sinh);
          break;

        case "cosh":
          bundle.X = (-3, 3);
          bundle.Y = (0, 6);
          bundle.AddFx(Maths.Cosh);
          bundle.AddXLabels(-2, 0, 2);
          bundle.AddYLabels(0, 1, 3);
          break;

        case "tanh":
          bundle.X = (-3, 3);
          bundle.Y = (-1.5, 1.5);
          bundle.AddFx(Maths.Tanh);
          bundle.AddYLabels(-1, 0, 1);
          break;

        case "csch":
          bundle.X = (-4, 4);
          bundle.Y = (-4, 4);
          // Hyperbolic cosecant and cotangent have a pole at 0, so each curve is cut back to ±0.1
          // around it.
          bundle.AddFx(Maths.Csch, (-4, -0.1), (+0.1, +4.0));
          bundle.AddXLabels(-2, 0, 2);
          bundle.AddYLabels(-2, 0, 2);
          break;

        case "sech":
          bundle.X = (-5, 5);
          bundle.Y = (-0.5, 1.5);
          bundle.AddFx(Maths.Sech);
          bundle.AddYLabels(-3, 0, 3);
          bundle.AddYLabels(0, 1);
          break;

        case "coth":
          bundle.X = (-3, 3);
          bundle.Y = (-4, 4);
          bundle.AddFx(Maths.Coth, (-3, -0.1), (+0.1, +3.0));
          bundle.AddXLabels(0.0);
          bundle.AddYLabels(-1, 0, 1);
          break;

        case "asinh":
          bundle.X = (-4, 4);
          bundle.Y = (-3, 3);
          bundle.AddFx(Maths.Asinh);
          bundle.AddXLabels(-2, 0, 2);
          bundle.AddYLabels(-2, 0, 2);
          break;

        case "acosh":
          bundle.X = (0, 4);
          bundle.Y = (-1, 3);
          // Inverse hyperbolic cosine starts at 1, its lower limit.
          bundle.AddFx(Maths.Acosh, (1.0, 4.0));
          bundle.AddXLabels(0, 1);
          bundle.AddYLabels(0, 2);
          break;

        case "atanh":
          bundle.X = (-2, 2);
          bundle.Y = (-3, 3);
          bundle.AddFx(Maths.Atanh);
          bundle.AddXLabels(-1, 0, 1);
          bundle.AddYLabels(-2, 0, 2);
          break;

        case "acsch":
          bundle.X = (-4, 4);
          bundle.Y = (-3, 3);
          bundle.AddFx(Maths.Acsch, (-4, -0.1), (+0.1, 4));
          bundle.AddXLabels(-2, 0, 2);
          bundle.AddYLabels(-2, 0, 2);
          break;

        case "asech":
          bundle.X = (0, 2);
          bundle.Y = (-1.0, 4);
          // The domain stops at 0.1, clear of 0, where inverse hyperbolic secant grows without
          // bound.
          bundle.AddFx(Maths.Asech, (0.1, 1.0));
          bundle.AddXLabels(0, 1);
          bundle.AddYLabels(0, 2);
          break;

        case "acoth":
          bundle.X = (-4, 4);
          bundle.Y = (-3, 3);
          bundle.AddFx(Maths.Acoth, (-4, -1), (+1, 4));
          bundle.AddXLabels(-1, 0, 1);
          bundle.AddYLabels(-2, 0, 2);
          break;

        case "log":
          bundle.X = (-1, 6);
          bundle.Y = (-3, 2);
          // Log is sampled from 0.01 because it is undefined at 0 and for negative x. The e label
          // is a named FxLabel.
          bundle.AddFx(Math.Log, (0.01, 6));
          bundle.XLabels.Add(new FxLabel(Math.E, "e"));
          bundle.AddXLabels(0, 1);
          bundle.AddYLabels(0, 1);
          break;

        case "exp":
          bundle.X = (-4, 2);
          bundle.Y = (-0.5, 8);
          bundle.AddFx(Math.Exp);
          bundle.AddXLabels(0, 1);
          bundle.AddYLabels(0, 1);
          break;

        case "airy":
          bundle.X = (-15, 5);
          bundle.Y = (-0.5, 1);
          bundle.AddXLabels(-10, -5, 0, 5);
          bundle.AddYLabels(-0.5, 0, 0.5, 1);
          bundle.AddFx(t => Maths.Airy(Maths.AiryKind.A, t));
          // Functions[1] is the second AddFx result in this case, so its colour replaces the
          // default pink.
          bundle.AddFx(t => Maths.Airy(Maths.AiryKind.B, t), (-15, 1));
          bundle.Functions[1].Colour = OpenColor.Teal8;
          break;

        case "bessel":
          bundle.X = (0, 20);
          bundle.Y = (-0.5, 1);
          bundle.AddXLabels(0, 5, 10, 20);
          bundle.AddYLabels(-0.5, 0, 0.5, 1);
          bundle.AddFx(t => Maths.Bessel(Maths.BesselKind.FirstKindOrderZero, t));
          bundle.AddFx(t => Maths.Bessel(Maths.BesselKind.FirstKindOrderOne, t));
          bundle.AddFx(t => Maths.Bessel(Maths.BesselKind.FirstKindOrderTwo, t));
          bundle.Functions[1].Colour = OpenColor.Teal8;
          bundle.Functions[2].Colour = OpenColor.Orange8;
          break;

        case "gamma":
          bundle.X = (-4, 4);
          bundle.Y = (-8, 8);
          bundle.AddXLabels(-3, -2, -1, 0, 1, 2);
          bundle.AddYLabels(-2, 0, 2);
          // Gamma has poles at 0 and at every negative integer. Each domain keeps 0.001 away from
          // them, as in (-0.999, -0.001).
          bundle.AddFx(Maths.Gamma, (-3.999, -3.001), (-2.999, -2.001), (-1.999, -1.001), (-0.999, -0.001), (0.001, 4));
          break;

        case "beta":
          bundle.X = (-0.1, 1);
          bundle.Y = (-1, 20);
          bundle.AddXLabels(0, 0.25, 0.5, 0.75);
          bundle.AddYLabels(0, 5, 10, 15);
          bundle.AddFx(x => Maths.Beta(x, 1), (0.01, 1));
          break;

        case "smoothstep":
          bundle.X = (-0.5, 1.5);
          bundle.Y = (0, 1);
          bundle.AddXLabels(0, 1);
          bundle.AddYLabels(0, 1);
          bundle.AddFx(Maths.SmoothStep);
          break;

        case "smootherstep":
          bundle.X = (-0.5, 1.5);
          bundle.Y = (0, 1);
          bundle.AddXLabels(0, 1);
          bundle.AddYLabels(0, 1);
          bundle.AddFx(Maths.SmootherStep);
          break;

        case "smootheststep":
          bundle.X = (-0.5, 1.5);
          bundle.Y = (0, 1);
          bundle.AddXLabels(0, 1);
          bundle.AddYLabels(0, 1);
          bundle.AddFx(Maths.SmoothestStep);
          break;

        case "logistic":
          bundle.X = (-6, 6);
          bundle.Y = (-0.25, 1.25);
          bundle.AddYLabels(0, 1);
          bundle.AddFx(Maths.Logistic);
          break;

        case "logit":
          bundle.X = (-0.25, 1.25);
          bundle.Y = (-6, 6);
          bundle.AddXLabels(0, 1);
          // Logit stays inside (0, 1), where it is finite.
          bundle.AddFx(Maths.Logit, (0.001, 0.999));
          break;

        case "snoise":
          bundle.X = (-1, 5);
          bundle.Y = (-1, 1);
          bundle.AddXLabels(0, 1, 2, 3, 4);
          bundle.AddYLabels(-1, 0, 1);

          // Three noise curves are added, with 3, 2 and 1 as the fifth SNoiseFunction argument.
          // The shade index 9 - phase * 3 gives 3, 6 and 9, and Last() picks the curve just added.
          for (int phase = 2; phase >= 0; phase--)
          {
            SNoiseFunction sNoise = new SNoiseFunction(0, 0, 0.5, 1, phase + 1, 0.5, 0);
            bundle.AddFx(sNoise.Y);
            bundle.Functions.Last().Colour = OpenColor.Create(OpenColor.Family.Pink, 9 - phase * 3);
          }
          break;

        case "example":
          bundle.X = (-2, 10);
          bundle.Y = (-3, 3);

          bundle.AddXLabels(0, 2, 3, 6);
          bundle.AddYLabels(-4, -2, 0, 2, 4);

          InterpolationFunction interp = new InterpolationFunction
            (
            InterpolationAlgorithm.Cubic,
            new Point2d[]
            {
            new Point2d(-3, -2.0),
            new Point2d(-2, 2.0),
            new Point2d(-1, -1.0),
            new Point2d(0, 1.0),
            new Point2d(1, 0.0),
            new Point2d(2, 0.5)
            }
            );

          InterpolationFunction poly = new InterpolationFunction
            (
            InterpolationAlgorithm.EquidistantPolynomial,
            new Point2d[]
            {
            new Point2d(3.3, 0.0),
            new Point2d(4.0, 2.0),
            new Point2d(5.0, 1.0),
            new Point2d(6.0, 0.0),
            new Point2d(8.0, 1.0),
            new Point2d(9.0, 1.0),
            new Point2d(11.0, 1.0)
            }
            );

          // Each interpolation curve is restricted to its own domain: the cubic over -3..2 and the
          // polynomial over 3..11.
          bundle.AddFx(interp.Y, (-3, 2));
          bundle.AddFx(poly.Y, (3, 11));
          break;

        default: return null;
      }

      // A bundle that gained no function is reported as null, the same as an unknown name.
      if (bundle.Functions.Count == 0) return null;
      return bundle;
    }


    /// <summary>
    /// Initialize a new function bundle with no parameter domain.
    /// </summary>
    public FxBundle()
    {
      // With these (0, 1) defaults, Add gives a function without domains the unit interval if it
      // is added before X is set.
      X = (0, 1);
      Y = (0, 1);
      XLabels = new HashSet<FxLabel>();
      YLabels = new HashSet<FxLabel>();
      Functions = new List<Fx>();
    }

    /// <summary>
    /// The parameter span over which samples are taken. Also determines the grid range.
    /// </summary>
    public (double, double) X { get; set; }

    /// <summary>
    /// The value span over which samples are taken. Also determines the grid range.
    /// </summary>
    public (double, double) Y { get; set; }

    /// <summary>
    /// Labels are kept in hash sets, so the order in which they are drawn follows the set, not the
    /// order they were added.
    /// </summary>
    public HashSet<FxLabel> XLabels { get; }
    public HashSet<FxLabel> YLabels { get; }

    public void AddXLabels(params double[] parameters)
    {
      // Each double goes through FxLabel's implicit conversion from double.
      foreach (double p in parameters) XLabels.Add(p);
    }

    public void AddYLabels(params double[] parameters)
    {
      foreach (double p in parameters) YLabels.Add(p);
    }

    /// <summary>
    /// Gets a modifyable collection of all functions bundled in this object.
    /// </summary>
    public List<Fx> Functions { get; }

    /// <summary>
    /// Create a new function and add it to this bundle. The new function is returned
    /// to the caller so any additional properties may be set.
    /// </summary>
    public Fx AddFx(Func<double, double> map, params (double, double)[] domains)
    {
      // New functions get a pink pen of width 2 and are marked continuous, so DrawFunctionFx
      // samples them pixel by pixel.
      Fx f = new Fx(map, new PenState(OpenColor.Pink8, 2.0f));
      f.Domains.AddRange(domains);
      f.Discrete = false;
      Add(f);
      return f;
    }

    public Fx AddFi(Func<int, double> map, params (double, double)[] domains)
    {
      // The double parameter is cast to int, which truncates toward zero, so -1.7 evaluates
      // map(-1). Discrete routes drawing to the step plot in DrawFunctionFi.
      Fx f = new Fx(x => map((int)x), new PenState(OpenColor.Pink8, 2.0f));
      f.Domains.AddRange(domains);
      f.Discrete = true;
      Add(f);
      return f;
    }

    /// <summary>
    /// Append a function to the bundle.
    /// Must be done to plot a function
    /// </summary>
    public void Add(Fx function)
    {
      // A function with no domains gets a copy of the current X. The tuple is a value, so later
      // changes to X do not move it.
      if (function.Domains.Count == 0)
      {
        function.Domains.Add((X.Item1, X.Item2));
      }
      Functions.Add(function);
    }

    /// <summary>
    /// Draw the axes/grid, tick markers, and all samples of all functions
    /// within <paramref name="frame"/>.
    /// </summary>
    public void Draw(Context context, Rectangle frame)
    {
      // Only the Graphics of the context is used.
      Draw(context.Graphics, frame);
    }

    /// <summary>
    /// Draw the axes/grid, tick markers, and all samples of all functions
    /// within <paramref name="frame"/>.
    /// </summary>
    public void Draw(Graphics graphics, Rectangle frame)
    {
      // The font grows with the larger side of frame, and the measured labels set how much space
      // is reserved for them.
      Font mFont = MarkerFont(frame);
      MeasureMarkers(mFont, out int mWidth, out int mHeight);

      // The plot area shrinks by the widest Y label plus 5 and the tallest X label plus 5 on the
      // label sides, and by 5 elsewhere. Y labels are drawn to the left of this area and X labels
      // below it.
      Rectangle fFrame = frame.AdjustSides(-mWidth - 5, -5, -5, -mHeight - 5);
      // The grid maps graph values to pixels for both later steps. Markers and curves are drawn
      // over it, and the border is drawn last, over the curves.
      OrthoGrid grid = DrawGrid(graphics, fFrame);
      DrawMarkers(graphics, mFont, fFrame, grid);
      DrawFunctions(graphics, fFrame, grid);

      graphics.DrawRectangle(Colors.Black, fFrame);
    }

    public Bitmap Draw(int width, int height)
    {
      // The caller owns the returned bitmap. The Graphics is disposed at the end of the method,
      // after drawing finishes.
      Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgba);
      using var graphics = new Graphics(bitmap);

      graphics.Clear(null);
      Draw(graphics, new Rectangle(0, 0, width, height));
      return bitmap;
    }

    /// <summary>
    /// Draw an OrthoGrid display background from this bundle.
    /// </summary>
    private OrthoGrid DrawGrid(Graphics graphics, RectangleF frame)
    {
      // The grid is set up with this bundle's X and Y, so its graph-to-control mapping matches the
      // plotted ranges.
      OrthoGrid grid = OrthoGrid.Default;
      grid.Setup(frame, X, Y);
      grid.Draw(Context.CreateFromGraphics(graphics, OsColours.WindowBackground), GridElements.Axes | GridElements.Lines);
      return grid;
    }

    private Font MarkerFont(RectangleF frame)
    {
      // The height is the larger side divided by 50, kept between 8 and 50. A 600 by 400 frame
      // gives 12.
      float fontHeight = Math.Max(frame.Width, frame.Height) / 50f;
      fontHeight = fontHeight.Clip(8, 50);

      return StandardFonts.Sans(FontSize.Normal).Resize(fontHeight);
    }

    private void MeasureMarkers(Font font, out int width, out int height)
    {
      width = 0;
      height = 0;

      // Only X label heights and Y label widths matter, since X labels sit below the plot and Y
      // labels to its left. With no labels, both stay 0.
      foreach (FxLabel t in XLabels) height = Math.Max(height, (int)font.MeasureString(t.Text).Height);
      foreach (FxLabel t in YLabels) width = Math.Max(width, (int)font.MeasureString(t.Text).Width);
    }

    private void DrawMarkers(Graphics graphics, Font font, RectangleF frame, OrthoGrid grid)
    {
      // This uses the same formula as MarkerFont, applied to the inner frame passed here.
      float fontHeight = Math.Max(frame.Width, frame.Height) / 50f;
      fontHeight = fontHeight.Clip(8, 50);

      // The line width is a tenth of the font height, kept between 1 and 5 and truncated. A height
      // of 12 gives 1.
      int lineThickness = (int)(fontHeight / 10f).Clip(1, 5);
      using Pen dash = new Pen(Colors.Black, lineThickness);
      dash.SetDash(2f, 2f);

      foreach (FxLabel tick in XLabels)
      {
        // Only the x coordinate is used. Each tick is a full-height dashed line with its text
        // hanging from the bottom end.
        grid.GridToControl(tick.Parameter, 0, out double cx, out _);
        LineF l = new LineF((float)cx, frame.Top, (float)cx, frame.Bottom);
        graphics.DrawLine(dash, l);
        graphics.DrawAnchoredText(StandardFonts.Sans(FontSize.Normal).Resize(fontHeight), Colors.Black, tick.Text, TextAnchor.UpperMiddle, l.End);
      }

      foreach (FxLabel tick in YLabels)
      {
        // Only the y coordinate is used. The text sits right-aligned 2 pixels left of the frame.
        grid.GridToControl(0, tick.Parameter, out _, out double cy);
        LineF l = new LineF(frame.Left, (float)cy, frame.Right, (float)cy);
        graphics.DrawLine(dash, l);
        graphics.DrawAnchoredText(StandardFonts.Sans(FontSize.Normal).Resize(fontHeight), Colors.Black, tick.Text, TextAnchor.CentreRight, l.Start.Move(-2, 0));
      }
    }

    private void DrawFunctions(Graphics graphics, RectangleF frame, OrthoGrid grid)
    {
      // The existing clip is saved, narrowed to the plot frame so curves and fills stay off the
      // labels, and restored afterwards. An empty clip is treated as no clip.
      RectangleF originalClipBounds = graphics.ClipBounds;
      if (originalClipBounds.IsEmpty)
        graphics.SetClip(frame);
      else
        graphics.SetClip(RectangleF.Intersect(originalClipBounds, frame));

      // Functions are drawn in list order, so later ones paint over earlier ones.
      foreach (Fx f in Functions)
      {
        if (f.Discrete)
          DrawFunctionFi(graphics, frame, grid, f);
        else
          DrawFunctionFx(graphics, frame, grid, f);

      }

      if (originalClipBounds.IsEmpty)
        graphics.ResetClip();
      else
        graphics.SetClip(originalClipBounds);
    }


    private void DrawFunctionFx(Graphics graphics, RectangleF frame, OrthoGrid grid, Fx f)
    {
      foreach ((double d0, double d1) in f.Domains)
      {
        grid.GridToControl(d0, 0, out double i0, out _);
        grid.GridToControl(d1, 0, out double i1, out _);

        // The sample count is the domain's width in pixels. A domain 300 pixels wide yields 300
        // samples, about one per pixel.
        double[] ts = d0.ArrayTo(d1, (int)(i1 - i0));
        double[] ys = ts.Convert(t => f.Map(t));

        // p0 and pz hold the first and last point of the current run; NaN means the run is empty.
        PointF p0 = new PointF(float.NaN, float.NaN);
        PointF pz = new PointF(float.NaN, float.NaN);
        List<PointF> ps = new List<PointF>(ts.Length);

        // draw flushes the current run. It fills and strokes the run if it has two or more points,
        // marks its ends, then clears everything so a new run can begin.
        void draw()
        {
          if (ps.Count > 1)
          {
            if (f.Filled)
            {
              // If we make sure that the function plotting extents always cover the X domain, even if it's all zeros
              // or negative, then there will be no need to emit extra points to fill.
              List<PointF> area = new List<PointF>(ps);
              // The fill polygon is closed down to the pixel row of y = 0. The last point drops
              // straight to that row, which then runs back under the first point.
              grid.GridToControl(0, 0, out _, out double y);
              area.Add(new PointF(area.Last().X, (float)y));
              area.Add(new PointF(area[0].X, (float)y));

              using var path = new GraphicsPath();
              path.AddLines(area);
              path.CloseFigure();
              // The fill uses the function colour at 20 percent of its alpha.
              graphics.FillMotif(path, MotifFlavour.Lines, MotifStrength.Medium, f.Colour.WithA(f.Colour.A * 0.2f));
            }

            using Pen p = f.Edge.ToPen();
            graphics.DrawLines(p, ps);
          }

          // Mark the end points of each visible run.
          if (!float.IsNaN(p0.X) && p0.X >= frame.Left && p0.X <= frame.Right)
            graphics.FillCircle(f.Edge.Colour, new CircleF(p0, f.Edge.Width * 1.5f));
          // End dots are drawn only when their x lies inside the frame, so runs cut off at the
          // edge get no dot there. A single-point run still gets a dot.
          if (!float.IsNaN(pz.X) && pz.X >= frame.Left && pz.X <= frame.Right)
            graphics.FillCircle(f.Edge.Colour, new CircleF(pz, f.Edge.Width * 1.5f));

          ps.Clear();
          p0 = new PointF(float.NaN, float.NaN);
          pz = new PointF(float.NaN, float.NaN);
        }

        for (int i = 0; i < ts.Length; i++)
        {
          // A NaN value ends the current run, so the line breaks there instead of joining across
          // the gap.
          if (double.IsNaN(ys[i]))
          {
            draw();
            continue;
          }

          grid.GridToControl(ts[i], ys[i], out double x, out double y);
          y = y.Clip(frame.Y - 10 * frame.Height, frame.Y + 11 * frame.Height); // keep points grouped to prevent false negatives for actual bounds test

          pz = new PointF((float)x, (float)y);
          if (float.IsNaN(p0.X)) p0 = pz;
          ps.Add(pz);
        }

        // Flush the last run of each domain.
        draw();
      }
    }

    private void DrawFunctionFi(Graphics graphics, RectangleF frame, OrthoGrid grid, Fx f)
    {
      foreach ((double f0, double f1) in f.Domains)
      {
        // Domain ends are truncated to integers.
        int i0 = (int)f0;
        int i1 = (int)f1;

        grid.GridToControl(i0, 0, out double u0, out _);
        grid.GridToControl(i1, 0, out double u1, out _);

        int[] ts = i0.ArrayTo(i1 + 1);
        double[] ys = ts.Convert(i => f.Map(i));
        PointF[] ps = new PointF[ts.Length * 2];

        for (int i = 0; i < ts.Length; i++)
        {
          // Each integer n becomes a flat step from x(n) to x(n + 1) at height f(n), and joining
          // consecutive steps draws the vertical risers. For example, values 0.2 at 0 and 0.5 at 1
          // give points (0, 0.2), (1, 0.2), (1, 0.5) and (2, 0.5) in graph units.
          grid.GridToControl(ts[i], ys[i], out double x0, out double y);
          grid.GridToControl(ts[i] + 1, 0, out double x1, out double _);
          ps[2 * i] = new PointF((float)x0, (float)y);
          ps[2 * i + 1] = new PointF((float)x1, (float)y);
        }

        // There is no NaN splitting here. The whole domain is drawn as one staircase and filled
        // down to y = 0, as in DrawFunctionFx.
        if (ps.Length > 1)
        {
          if (f.Filled)
          {
            // If we make sure that the function plotting extents always cover the X domain, even if it's all zeros
            // or negative, then there will be no need to emit extra points to fill.
            List<PointF> area = new List<PointF>(ps);
            grid.GridToControl(0, 0, out _, out double y);
            area.Add(new PointF(area.Last().X, (float)y));
            area.Add(new PointF(area[0].X, (float)y));

            using var path = new GraphicsPath();
            path.AddLines(area);
            path.CloseFigure();
            graphics.FillMotif(path, MotifFlavour.Lines, MotifStrength.Medium, f.Colour.WithA(f.Colour.A * 0.2f));
          }

          using Pen p = f.Edge.ToPen();
          graphics.DrawLines(p, ps);
        }
      }
    }
  }

}
