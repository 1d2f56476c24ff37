/*
 * Builds and draws small function plots: a bundle holds an x and y view range, sets of axis labels
 * and an ordered list of Fx curves, each with its own domains. Static factories fill a bundle from
 * a probability distribution (a filled, dashed CDF first, then the PDF on top) or from a named
 * standard function, with view ranges and labels chosen per case. Drawing measures the label text
 * to inset the plot rectangle, sets up an orthogonal grid from X and Y, draws dashed label
 * markers, then clips to the plot area and draws each curve. Continuous curves become polylines
 * that break at NaN, and discrete ones become steps. X should be set before adding curves without
 * domains, because Add copies the current X range as their default domain.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Extensions;
using Grasshopper.Types.Functions.Standard;
using Grasshopper.Types.Random;

namespace Grasshopper.UI.Graphing;

public sealed class FxBundle
{
  /// <summary>
  /// Maps a distribution kind to a preset instance with fixed parameters and plots it. Several
  /// discrete presets pass an explicit integer window instead of relying on the clamped support.
  /// Any kind not listed yields null.
  /// </summary>
  public static FxBundle? CreateStandardPdfCdf(DistributionType distribution) => distribution switch
  {
    DistributionType.Bernoulli => CreateStandardPdfCdf(DiscreteDistribution.CreateBernoulli(0.3)),
    DistributionType.Beta => CreateStandardPdfCdf(ContinuousDistribution.CreateBeta(0.5, 0.5)),
    DistributionType.Binomial => CreateStandardPdfCdf(DiscreteDistribution.CreateBinomial(0.7, 12)),
    DistributionType.Cauchy => CreateStandardPdfCdf(ContinuousDistribution.CreateCauchy(2.0, 0.5)),
    DistributionType.Chi => CreateStandardPdfCdf(ContinuousDistribution.CreateChi(2.0)),
    DistributionType.ChiSquare => CreateStandardPdfCdf(ContinuousDistribution.CreateChiSquare(3.0)),
    DistributionType.ConwayMaxwell => CreateStandardPdfCdf(DiscreteDistribution.CreateConwayMaxwell(3, 1.1), 0, 16),
    DistributionType.Erlang => CreateStandardPdfCdf(ContinuousDistribution.CreateErlang(3, 0.5)),
    DistributionType.FoldedNormal => CreateStandardPdfCdf(ContinuousDistribution.CreateFoldedNormal(1.0, 0.5)),
    DistributionType.Gamma => CreateStandardPdfCdf(ContinuousDistribution.CreateGamma(9.0, 2.0)),
    DistributionType.Geometric => CreateStandardPdfCdf(DiscreteDistribution.CreateGeometric(0.5), 0, 16),
    DistributionType.Gompertz => CreateStandardPdfCdf(ContinuousDistribution.CreateGompertz(0.1, 1.0)),
    DistributionType.HyperGeometric => CreateStandardPdfCdf(DiscreteDistribution.CreateHyperGeometric(50, 20, 20)),
    DistributionType.IrwinHall => CreateStandardPdfCdf(ContinuousDistribution.CreateIrwinHall(3)),
    DistributionType.Laplace => CreateStandardPdfCdf(ContinuousDistribution.CreateLaplace(1.0, 0.5)),
    DistributionType.LogNormal => CreateStandardPdfCdf(ContinuousDistribution.CreateLogNormal(0.1, 0.5)),
    DistributionType.Normal => CreateStandardPdfCdf(ContinuousDistribution.CreateNormal(0.0, 0.5)),
    DistributionType.Pareto => CreateStandardPdfCdf(ContinuousDistribution.CreatePareto(1.8, 1.0)),
    DistributionType.Poisson => CreateStandardPdfCdf(DiscreteDistribution.CreatePoisson(4.0), 0, 16),
    DistributionType.Rayleigh => CreateStandardPdfCdf(ContinuousDistribution.CreateRayleigh(1.0)),
    DistributionType.StudentT => CreateStandardPdfCdf(ContinuousDistribution.CreateStudentT(0.0, 1.0, 1.0)),
    DistributionType.Triangular => CreateStandardPdfCdf(ContinuousDistribution.CreateTriangular(-1.25, 0.25, 0.75)),
    DistributionType.Uniform => CreateStandardPdfCdf(ContinuousDistribution.CreateUniform(-0.75, 0.75)),
    DistributionType.UniformDiscreet => CreateStandardPdfCdf(DiscreteDistribution.CreateUniform(1, 6)),
    DistributionType.UPower => CreateStandardPdfCdf(ContinuousDistribution.CreateUPower(-4.0, 4.0, 2)),
    DistributionType.Weibull => CreateStandardPdfCdf(ContinuousDistribution.CreateWeibull(1.5, 1.0)),
    DistributionType.Wigner => CreateStandardPdfCdf(ContinuousDistribution.CreateWignerSemiCircle(-0.75, 0.75)),
    DistributionType.Zipf => CreateStandardPdfCdf(DiscreteDistribution.CreateZipf(1, 14), 0, 10),
    _ => null,
  };

  /// <summary>
  /// Picks a centre value from the mean, then the median, then the mode, taking the first that is
  /// not NaN. If all three are NaN, it uses 0 clipped into the support. Bounds at or beyond ±1e12
  /// are treated as unbounded and replaced by searched quantiles.
  /// </summary>
  public static FxBundle CreateStandardPdfCdf(ContinuousDistribution distribution)
  {
    var a = distribution.Minimum;
    var b = distribution.Maximum;
    var ml = distribution.Mean;
    if (double.IsNaN(ml))
    {
      ml = distribution.Median;
    }

    if (double.IsNaN(ml))
    {
      ml = distribution.Mode;
    }

    if (double.IsNaN(ml))
    {
      // With finite bounds, for example a support of [2, 5], this yields 2. Only this fallback
      // centre is used as the start of the quantile searches below.
      ml = 0.0.Clip(a, b);
    }

    if (a <= -1e12)
    {
      // The lower edge becomes the x where the CDF reaches 0.05, searched from the centre. It is
      // then snapped outward: to a tenth when it is under 1 in magnitude, otherwise to a whole
      // number. For example, -0.437 becomes floor(-4.37) / 10 = -0.5, and -3.2 becomes -4.
      a = Maths.SearchFunction(distribution.CumulativeAt, ml, 0.05);
      if (Math.Abs(a) < 1.0)
      {
        a = 0.1 * Math.Floor(10.0 * a);
      }
      else
      {
        a = Math.Floor(a);
      }
    }

    if (b >= 1e12)
    {
      // The upper edge mirrors the lower one, using the 0.95 point and snapping outward with
      // Ceiling. For example, 0.42 becomes 0.5 and 2.3 becomes 3.
      b = Maths.SearchFunction(distribution.CumulativeAt, ml, 0.95);
      if (Math.Abs(b) < 1.0)
      {
        b = 0.1 * Math.Ceiling(10.0 * b);
      }
      else
      {
        b = Math.Ceiling(b);
      }
    }

    // Samples the density at 256 evenly spaced points. They run from a up to, but not including,
    // b, since t stops at 255/256. The tracked maximum later becomes the top of the y range
    // through the double conversion.
    var ys = new Maths.MaximumSearch<double>((0.0, 5.0), 1.1, 1.1);
    for (var i = 0; i < 256; i++)
    {
      var t = i / 256.0;
      var p = distribution.ProbabilityAt((1.0 - t) * a + t * b);
      ys.Consider(p, p);
    }

    // cdf first as it covers the whole area...
    var delta = (b - a) * 0.1;
    // Pads the view by 10% of the span on each side, but never past the true support. For example,
    // a = 0, b = 10 and Minimum = 0 give an x range of 0..11.
    var f0 = a - delta;
    var f1 = b + delta;
    f0 = Math.Max(f0, distribution.Minimum);
    f1 = Math.Min(f1, distribution.Maximum);
    var fx = new FxBundle
    {
      X = (f0, f1),
      Y = (-0.1, (double)ys),
    };

    // Plain doubles convert to labels implicitly. The mean and median carry explicit text so they
    // read as words rather than numbers.
    fx.XLabels.Add(a);
    fx.XLabels.Add(b);
    fx.XLabels.Add(new(distribution.Mean, "mean"));
    fx.XLabels.Add(new(distribution.Median, "median"));

    var pen = new Eto.Drawing.PenState(distribution.Type.ToColour(), edge: 2.0f);
    // Curves are drawn in list order, so the grey dashed, filled CDF goes in before the PDF and
    // ends up underneath it. Neither curve gets an explicit domain, so Add gives both the x range
    // set above.
    var cdf = new Fx(distribution.CumulativeAt, new Eto.Drawing.PenState(Eto.Drawing.Colors.DimGray, edge: 2.0f, dashes: new[] { 2.0f, 2.0f })) { Filled = true };
    var pdf = new Fx(distribution.ProbabilityAt, pen);
    fx.Add(cdf);
    fx.Add(pdf);
    return fx;
  }

  /// <summary>
  /// Keeps the plotted window finite. The lower end is at least -100, and the upper end lies
  /// between a+1 and a+1000. For example, support [0, int.MaxValue] gives a window of 0..1000.
  /// </summary>
  public static FxBundle CreateStandardPdfCdf(DiscreteDistribution distribution)
  {
    var a = Math.Max(-100, distribution.Minimum);
    var b = distribution.Maximum.Clip(a + 1, a + 1000);
    return CreateStandardPdfCdf(distribution, a, b);
  }

  /// <summary>
  /// Plots a discrete distribution over the integer window [a, b]. The local wrappers let the
  /// curves be evaluated at any double in the view, not only at integers in the support.
  /// </summary>
  public static FxBundle CreateStandardPdfCdf(DiscreteDistribution distribution, int a, int b)
  {
    double Cumulative(double x)
    {
      // Fractional x rounds to the nearest integer, so the plotted CDF is a flat step between
      // integers. Left of the support it is 0 and right of it it is 1, so the fill stays sensible
      // across the padded view.
      var i = Round(x);
      if (i < distribution.Minimum)
      {
        return 0.0;
      }

      if (i > distribution.Maximum)
      {
        return 1.0;
      }

      return distribution.CumulativeAt(i);
    }

    double Probability(double x)
    {
      // The PDF wrapper returns 0 outside the support instead of calling the distribution with an
      // out-of-range integer.
      var i = Round(x);
      if (i < distribution.Minimum)
      {
        return 0.0;
      }

      if (i > distribution.Maximum)
      {
        return 0.0;
      }

      return distribution.ProbabilityAt(i);
    }

    // The peak is taken only over integers that are in both the window and the support. If that
    // overlap is empty, nothing is considered.
    var ys = new Maths.MaximumSearch<double>();
    for (var i = Math.Max(a, distribution.Minimum); i <= Math.Min(b, distribution.Maximum); i++)
    {
      var p = distribution.ProbabilityAt(i);
      ys.Consider(p, p);
    }

    // cdf first as it covers the whole area...
    var delta = Math.Max(2, (b - a) / 40);
    // The padding is at least 2, otherwise 1/40 of the span under integer division. For example, a
    // = 0, b = 16 gives 16/40 = 0, so delta is 2 and the view is -2..18. The y top is at least 1
    // so the whole CDF fits, plus 5% headroom. A peak of 0.3 gives 1.05.
    var f0 = a - delta;
    var f1 = b + delta;
    var fx = new FxBundle
    {
      X = (f0, f1),
      Y = (-0.05, Math.Max(1.0, ys.Instance) * 1.05),
    };

    // Unlike the continuous plot, this one labels the mode and median, not the mean.
    fx.XLabels.Add(a);
    fx.XLabels.Add(b);
    fx.XLabels.Add(distribution.Mode);
    fx.XLabels.Add(distribution.Median);

    var pen = new Eto.Drawing.PenState(distribution.Type.ToColour(), edge: 2.0f);
    // The rounding wrappers are plotted, not the raw distribution methods. That is why sampling at
    // every pixel yields steps.
    var cdf = new Fx(Cumulative, new Eto.Drawing.PenState(Eto.Drawing.Colors.DimGray, edge: 2.0f, dashes: new[] { 2.0f, 2.0f })) { Filled = true };
    var pdf = new Fx(Probability, pen);
    fx.Add(cdf);
    fx.Add(pdf);
    return fx;
  }

  /// <summary>
  /// Matches the name case-insensitively. Each case sets the view ranges before AddFx so that
  /// curves without explicit domains take the view's x range. Where domains are listed, they leave
  /// gaps around poles or cover only the real domain. Each domain is drawn as a separate polyline,
  /// so no line jumps across an asymptote. An unknown name returns null, as does a bundle that ends
  /// up with no curves.
  /// </summary>
  public static FxBundle? CreateStandardFunction(string name)
  {
    var fx = new FxBundle();
    switch (name.ToLowerInvariant())
    {
      case "sin":
        fx.X = (-2, 8);
        fx.Y = (-1.5, 1.5);
        fx.AddFx(Maths.Sin);
        fx.AddXLabels(0, Math.PI / 2.0, Math.PI, 3.0 * Math.PI / 2.0, Maths.Tau);
        fx.AddYLabels(-1, 0, +1);
        break;
      case "cos":
        fx.X = (-2, 8);
        fx.Y = (-1.5, 1.5);
        fx.AddFx(Maths.Cos);
        fx.AddXLabels(0, Math.PI / 2.0, Math.PI, 3.0 * Math.PI / 2.0, Maths.Tau);
        fx.AddYLabels(-1, 0, +1);
        break;
      case "tan":
        fx.X = (-1.8, 8);
        fx.Y = (-3, 3);
        // The domains stop short of the poles near π/2 ≈ 1.57, 3π/2 ≈ 4.71 and 5π/2 ≈ 7.85.
        fx.AddFx(Maths.Tan, (-1.3, 1.3), (1.8, 4.5), (5.0, 7.6));
        fx.AddXLabels(0, Math.PI / 2.0, Math.PI, 3.0 * Math.PI / 2.0, Maths.Tau);
        break;
      case "cot":
        fx.X = (-2, 8);
        fx.Y = (-3, 3);
        // The gaps straddle the poles at 0, π ≈ 3.14 and 2π ≈ 6.28.
        fx.AddFx(Maths.Cot, (-2.0, -0.2), (0.2, 2.9), (3.4, 6), (6.5, 8));
        fx.AddXLabels(0, Math.PI / 2.0, Math.PI, 3.0 * Math.PI / 2.0, Maths.Tau);
        break;
      case "sec":
        fx.X = (-3, 8);
        fx.Y = (-4, 4);
        // The gaps straddle the poles near -π/2, π/2, 3π/2 and 5π/2.
        fx.AddFx(Maths.Sec, (-3.0, -1.8), (-1.4, 1.4), (1.8, 4.5), (4.9, 7.7));
        fx.AddYLabels(-1, 0, +1);
        fx.AddXLabels(0, Math.PI / 2.0, Math.PI, 3.0 * Math.PI / 2.0, Maths.Tau);
        break;
      case "csc":
        fx.X = (-3, 9);
        fx.Y = (-4, 4);
        // The gaps straddle the poles at 0, π, 2π and 3π ≈ 9.42.
        fx.AddFx(Maths.Csc, (-3.0, -0.2), (0.2, 3.0), (3.3, 6.1), (6.5, 9));
        fx.AddYLabels(-1, 0, +1);
        fx.AddXLabels(0, Math.PI / 2.0, Math.PI, 3.0 * Math.PI / 2.0, Maths.Tau);
        break;
      case "asin":
        fx.X = (-1.5, 1.5);
        fx.Y = (-2, 2);
        // The inverse functions get domains limited to where they are real-valued, such as [-1, 1]
        // here and |x| ≥ 1 for acsc and asec.
        fx.AddFx(Maths.Asin, (-1, 1));
        fx.AddXLabels(-1, 0, +1);
        fx.AddYLabels(-Math.PI / 2.0, 0, Math.PI / 2.0);
        break;
      case "acos":
        fx.X = (-1.5, 1.5);
        fx.Y = (-0.5, 4);
        fx.AddFx(Maths.Acos, (-1, 1));
        fx.AddXLabels(-1, 0, +1);
        fx.AddYLabels(0, Math.PI);
        break;
      case "atan":
        fx.X = (-6, 6);
        fx.Y = (-2, 2);
        fx.AddFx(Maths.Atan);
        fx.AddYLabels(-Math.PI / 2.0, 0, Math.PI / 2.0);
        break;
      case "acsc":
        fx.X = (-6, 6);
        fx.Y = (-2, 2);
        fx.AddFx(Maths.Acsc, (-6, -1), (1, 6));
        fx.AddXLabels(-1, 0, +1);
        fx.AddYLabels(-Math.PI / 2.0, 0, Math.PI / 2.0);
        break;
      case "asec":
        fx.X = (-6, 6);
        fx.Y = (-0.5, 4);
        fx.AddFx(Maths.Asec, (-6, -1), (1, 6));
        fx.AddXLabels(-1, 0, +1);
        fx.AddYLabels(0, Math.PI / 2.0, Math.PI);
        break;
      case "acot":
        fx.X = (-6, 6);
        fx.Y = (-0.5, 4);
        fx.AddFx(Maths.Acot);
        fx.AddYLabels(0, Math.PI / 2.0, Math.PI);
        break;
      case "sinh":
        fx.X = (-2, 2);
        fx.Y = (-4, 4);
        fx.AddFx(Maths.Sinh);
        break;
      case "cosh":
        fx.X = (-3, 3);
        fx.Y = (0, 6);
        fx.AddFx(Maths.Cosh);
        fx.AddXLabels(-2, 0, 2);
        fx.AddYLabels(0, 1, 3);
        break;
      case "tanh":
        fx.X = (-3, 3);
        fx.Y = (-1.5, 1.5);
        fx.AddFx(Maths.Tanh);
        fx.AddYLabels(-1, 0, +1);
        break;
      case "csch":
        fx.X = (-4, 4);
        fx.Y = (-4, 4);
        fx.AddFx(Maths.Csch, (-4, -0.1), (0.1, 4));
        fx.AddXLabels(-2, 0, +2);
        fx.AddYLabels(-2, 0, +2);
        break;
      case "sech":
        fx.X = (-5, 5);
        fx.Y = (-0.5, 1.5);
        fx.AddFx(Maths.Sech);
        fx.AddXLabels(-3, 0, +3);
        fx.AddYLabels(0, 1);
        break;
      case "coth":
        fx.X = (-3, 3);
        fx.Y = (-4, 4);
        fx.AddFx(Maths.Coth, (-3, -0.1), (0.1, 3));
        fx.AddXLabels(0);
        fx.AddYLabels(-1, 0, +1);
        break;
      case "asinh":
        fx.X = (-4, 4);
        fx.Y = (-3, 3);
        fx.AddFx(Maths.Asinh);
        fx.AddXLabels(-2, 0, 2);
        fx.AddYLabels(-2, 0, 2);
        break;
      case "acosh":
        fx.X = (0, 4);
        fx.Y = (-1, 3);
        fx.AddFx(Maths.Acosh, (1, 4));
        fx.AddXLabels(0, 1);
        fx.AddYLabels(0, 2);
        break;
      case "atanh":
        fx.X = (-2, 2);
        fx.Y = (-3, 3);
        fx.AddFx(Maths.Atanh);
        fx.AddXLabels(-1, 0, 1);
        fx.AddYLabels(-2, 0, 2);
        break;
      case "acsch":
        fx.X = (-4, 4);
        fx.Y = (-3, 3);
        fx.AddFx(Maths.Acsch, (-4, -0.1), (0.1, 4));
        fx.AddXLabels(-2, 0, 2);
        fx.AddYLabels(-2, 0, 2);
        break;
      case "asech":
        fx.X = (0, 2);
        fx.Y = (-1, 4);
        fx.AddFx(Maths.Asech, (0.1, 1));
        fx.AddXLabels(0, 1);
        fx.AddYLabels(0, 2);
        break;
      case "acoth":
        fx.X = (-4, 4);
        fx.Y = (-3, 3);
        fx.AddFx(Maths.Acoth, (-4, -1), (1, 4));
        fx.AddXLabels(-1, 0, +1);
        fx.AddYLabels(-2, 0, +2);
        break;
      case "log":
        fx.X = (-1, 6);
        fx.Y = (-3, 2);
        // Log starts just above zero, at 0.01, where the curve is about -4.6. The vertical clamp
        // in drawing keeps that point within reach.
        fx.AddFx(Math.Log, (0.01, 6));
        fx.XLabels.Add(new(Math.E, "e"));
        fx.AddXLabels(0, 1);
        fx.AddYLabels(0, 1);
        break;
      case "exp":
        fx.X = (-4, 2);
        fx.Y = (-0.5, 8);
        fx.AddFx(Math.Exp);
        fx.AddXLabels(0, 1);
        fx.AddYLabels(0, 1);
        break;
      case "airy":
        fx.X = (-15, 5);
        fx.Y = (-0.5, 1.0);
        fx.AddXLabels(-10, -5, 0, 5);
        fx.AddYLabels(-0.5, 0.0, 0.5, 1.0);
        fx.AddFx(t => Maths.Airy(Maths.AiryKind.A, t));
        fx.AddFx(t => Maths.Airy(Maths.AiryKind.B, t), (-15.0, 1.0));
        // AddFx appends, so index 1 is the second curve added. The colour is changed after adding
        // because AddFx always starts with the pink pen. The Bi curve is limited to x ≤ 1.
        fx.Functions[1].Colour = Eto.Drawing.OpenColor.Teal8;
        break;
      case "bessel":
        fx.X = (0, 20);
        fx.Y = (-0.5, 1.0);
        fx.AddXLabels(0.0, 5.0, 10.0, 20.0);
        fx.AddYLabels(-0.5, 0.0, 0.5, 1.0);
        fx.AddFx(t => Maths.Bessel(Maths.BesselKind.FirstKindOrderZero, t));
        fx.AddFx(t => Maths.Bessel(Maths.BesselKind.FirstKindOrderOne, t));
        fx.AddFx(t => Maths.Bessel(Maths.BesselKind.FirstKindOrderTwo, t));
        fx.Functions[1].Colour = Eto.Drawing.OpenColor.Teal8;
        fx.Functions[2].Colour = Eto.Drawing.OpenColor.Orange8;
        break;
      case "gamma":
        fx.X = (-4, +4);
        fx.Y = (-8, +8);
        fx.AddXLabels(-3, -2, -1, 0, 1, 2);
        fx.AddYLabels(-2, 0, +2);
        // Leaves a 0.002-wide gap around each pole at 0, -1, -2 and -3 so each branch is drawn
        // separately.
        fx.AddFx(Maths.Gamma, (-3.999, -3.001), (-2.999, -2.001), (-1.999, -1.001), (-0.999, -0.001), (0.001, 4));
        break;
      case "beta":
        fx.X = (-0.1, 1);
        fx.Y = (-1, 20);
        fx.AddXLabels(0, 0.25, 0.5, 0.75);
        fx.AddYLabels(0, 5, 10, 15);
        fx.AddFx(x => Maths.Beta(x, 1.0), (0.01, 1));
        break;
      case "smoothstep":
        fx.X = (-0.5, 1.5);
        fx.Y = (0, 1);
        fx.AddXLabels(0, 1);
        fx.AddYLabels(0, 1);
        fx.AddFx(Maths.SmoothStep);
        break;
      case "smootherstep":
        fx.X = (-0.5, 1.5);
        fx.Y = (0, 1);
        fx.AddXLabels(0, 1);
        fx.AddYLabels(0, 1);
        fx.AddFx(Maths.SmootherStep);
        break;
      case "smootheststep":
        fx.X = (-0.5, 1.5);
        fx.Y = (0, 1);
        fx.AddXLabels(0, 1);
        fx.AddYLabels(0, 1);
        fx.AddFx(Maths.SmoothestStep);
        break;
      case "logistic":
        fx.X = (-6, 6);
        fx.Y = (-0.25, 1.25);
        fx.AddYLabels(0, 1.0);
        fx.AddFx(Maths.Logistic);
        break;
      case "logit":
        fx.X = (-0.25, 1.25);
        fx.Y = (-6, 6);
        fx.AddXLabels(0, 1.0);
        fx.AddFx(Maths.Logit, (0.001, 0.999));
        break;
      case "snoise":
        fx.X = (-1, 5);
        fx.Y = (-1, 1);
        fx.AddXLabels(0.0, 1.0, 2.0, 3.0, 4.0);
        fx.AddYLabels(-1, 0, 1);
        // Counts down, so the curves are built with a fifth argument of 3, 2 and then 1. They get
        // shade indices 3, 6 and then 9, and the last one added, with shade 9, is drawn on top.
        for (var i = 2; i >= 0; i--)
        {
          var snoise = new SNoiseFunction(0, 0, 0.5, 1, i + 1, 0.5, 0);
          fx.AddFx(snoise.Y);
          fx.Functions.Last().Colour = Eto.Drawing.OpenColor.Create(Eto.Drawing.OpenColor.Family.Pink, 9 - (i * 3));
        }

        break;
      case "example":
        fx.X = (-2, 10);
        fx.Y = (-3, 3);
        fx.AddXLabels(0, 2, 3, 6);
        fx.AddYLabels(-4, -2, 0, 2, 4);
        // Two interpolants over separate point sets. Each is drawn only over its own x span, -3..2
        // and 3..11, which extends beyond the -2..10 view and is clipped when drawn.
        var primer = new InterpolationFunction(
          InterpolationAlgorithm.Cubic,
          new[]
          {
            new Rhino.Geometry.Point2d(-3.0, -2.0),
            new Rhino.Geometry.Point2d(-2.0, +2.0),
            new Rhino.Geometry.Point2d(-1.0, -1.0),
            new Rhino.Geometry.Point2d(+0.0, +1.0),
            new Rhino.Geometry.Point2d(+1.0, +0.0),
            new Rhino.Geometry.Point2d(+2.0, +0.5)
          }
        );
        var primest = new InterpolationFunction(
          InterpolationAlgorithm.EquidistantPolynomial,
          new[]
          {
            new Rhino.Geometry.Point2d(3.3, 0.0),
            new Rhino.Geometry.Point2d(4.0, +2.0),
            new Rhino.Geometry.Point2d(5.0, +1.0),
            new Rhino.Geometry.Point2d(6.0, +0.0),
            new Rhino.Geometry.Point2d(8.0, +1.0),
            new Rhino.Geometry.Point2d(9.0, +1.0),
            new Rhino.Geometry.Point2d(11, +1.0)
          }
        );
        fx.AddFx(primer.Y, (-3, 2));
        fx.AddFx(primest.Y, (3, 11));
        break;
      default:
        return null;
    }

    if (fx.Functions.Count == 0)
    {
      return null;
    }

    return fx;
  }

  /// <summary>
  /// Starts with unit ranges and empty collections. The label sets are hash sets, so adding an
  /// equal label again has no effect.
  /// </summary>
  public FxBundle()
  {
    X = (0, 1);
    Y = (0, 1);
    XLabels = new();
    YLabels = new();
    Functions = new();
  }

  public (double Min, double Max) X { get; set; }
  public (double Min, double Max) Y { get; set; }

  public HashSet<FxLabel> XLabels { get; }
  public HashSet<FxLabel> YLabels { get; }

  public void AddXLabels(params double[] parameters)
  {
    foreach (var p in parameters)
    {
      XLabels.Add(p);
    }
  }

  public void AddYLabels(params double[] parameters)
  {
    foreach (var p in parameters)
    {
      YLabels.Add(p);
    }
  }

  public List<Fx> Functions { get; }

  /// <summary>
  /// Wraps a continuous map with the default pink, 2 px pen. If no domains are given, Add supplies
  /// the current X range.
  /// </summary>
  public Fx AddFx(Func<double, double> map, params (double, double)[] domains)
  {
    var pen = new Eto.Drawing.PenState(Eto.Drawing.OpenColor.Pink8, 2.0f);
    var function = new Fx(map, pen);
    function.Domains.AddRange(domains);
    function.Discrete = false;
    Add(function);
    return function;
  }

  /// <summary>
  /// Casts x to int, which truncates toward zero, so -1.5 maps to -1. The curve is marked Discrete
  /// so it is drawn as steps by DrawFunctionFi.
  /// </summary>
  public Fx AddFi(Func<int, double> map, params (double, double)[] domains)
  {
    var pen = new Eto.Drawing.PenState(Eto.Drawing.OpenColor.Pink8, 2.0f);
    var function = new Fx(x => map((int)x), pen);
    function.Domains.AddRange(domains);
    function.Discrete = true;
    Add(function);
    return function;
  }

  /// <summary>
  /// The default domain is a copy of X taken at add time. Changing X afterwards does not widen or
  /// narrow curves that are already added.
  /// </summary>
  public void Add(Fx function)
  {
    if (function.Domains.Count == 0)
    {
      function.Domains.Add((X.Min, X.Max));
    }

    Functions.Add(function);
  }

  public void Draw(Eto.Drawing.Context context, Eto.Drawing.Rectangle frame)
  {
    Draw(context.Graphics, frame);
  }

  /// <summary>
  /// Shrinks the frame by the widest y label and the tallest x label plus 5 px margins, leaving
  /// room for labels drawn left of and below the plot. The grid must be set up before the markers
  /// and curves, because both map through it. The border is drawn last, over everything.
  /// </summary>
  public void Draw(Eto.Drawing.Graphics graphics, Eto.Drawing.Rectangle frame)
  {
    var font = MarkerFont(frame);
    MeasureMarkers(font, out var xw, out var yh);
    var rect = frame.AdjustSides(-xw - 5, -5, -5, -yh - 5);
    var grid = DrawGrid(graphics, rect);
    DrawMarkers(graphics, font, rect, grid);
    DrawFunctions(graphics, rect, grid);
    graphics.DrawRectangle(Eto.Drawing.Colors.Black, rect);
  }

  /// <summary>
  /// Renders into a new 32-bit RGBA bitmap of the given size. The graphics object is disposed here,
  /// but the returned bitmap is left to the caller.
  /// </summary>
  public Eto.Drawing.Bitmap Draw(int width, int height)
  {
    var bitmap = new Eto.Drawing.Bitmap(width, height, Eto.Drawing.PixelFormat.Format32bppRgba);
    using (var graphics = new Eto.Drawing.Graphics(bitmap))
    {
      graphics.Clear(null!);
      Draw(graphics, new(0, 0, width, height));
    }

    return bitmap;
  }

  /// <summary>
  /// Configures the grid to map the X and Y view ranges onto the plot rectangle. It draws axes and
  /// grid lines, then returns the grid so later steps can map coordinates the same way.
  /// </summary>
  private UI.Grid.OrthoGrid DrawGrid(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF frame)
  {
    var grid = UI.Grid.OrthoGrid.Default;
    grid.Setup(frame, X, Y);
    grid.Draw(Eto.Drawing.Context.CreateFromGraphics(graphics), UI.Grid.GridElements.Axes | UI.Grid.GridElements.Lines);
    return grid;
  }

  private Eto.Drawing.Font MarkerFont(Eto.Drawing.RectangleF frame)
  {
    // The font size scales with the larger side. For example, 800 px gives 16, clipped to the
    // range 8..50.
    var fontSize = (Math.Max(frame.Width, frame.Height) / 50.0f).Clip(8.0f, 50.0f);
    return Eto.Drawing.SystemFonts.Label(fontSize);
  }

  /// <summary>
  /// Height is taken from the x labels, which sit below the plot, and width from the y labels,
  /// which sit to its left. These two values size the insets in Draw.
  /// </summary>
  private void MeasureMarkers(Eto.Drawing.Font font, out int width, out int height)
  {
    width = 0;
    height = 0;
    foreach (var label in XLabels)
    {
      height = Math.Max(height, (int)font.MeasureString(label.Text).Height);
    }

    foreach (var label in YLabels)
    {
      width = Math.Max(width, (int)font.MeasureString(label.Text).Width);
    }
  }

  internal static int Round(double x) => (int)Math.Round(x);

  /// <summary>
  /// Recomputes the same clipped size as MarkerFont. The dashed pen width is a tenth of that,
  /// clipped to 1..5 and truncated, so size 16 gives 1.6 and then 1.
  /// </summary>
  private void DrawMarkers(Eto.Drawing.Graphics graphics, Eto.Drawing.Font font, Eto.Drawing.RectangleF frame, UI.Grid.OrthoGrid grid)
  {
    var fontSize = Math.Max(frame.Width, frame.Height) / 50.0f;
    fontSize = fontSize.Clip(8, 50);
    var width = (int)(fontSize / 10.0f).Clip(1.0f, 5.0f);
    using var pen = new Eto.Drawing.Pen(Eto.Drawing.Colors.Black, width);
    pen.SetDash(2.0f, 2.0f);
    foreach (var label in XLabels)
    {
      // Only the x coordinate of each x label is used. The line spans the full plot height, and
      // the text hangs below its bottom end.
      grid.GridToControl(label.Parameter, 0.0, out var cx, out _);
      var line = new Eto.Drawing.LineF(cx.ToSingle(), frame.Top, cx.ToSingle(), frame.Bottom);
      graphics.DrawLine(pen, line);
      graphics.DrawAnchoredText(Eto.Drawing.SystemFonts.Label(fontSize), Eto.Drawing.Colors.Black, label.Text, TextAnchor.UpperMiddle, line.End);
    }

    foreach (var label in YLabels)
    {
      // Y labels draw a full-width line, with text right-aligned 2 px left of the plot's left
      // edge.
      grid.GridToControl(0.0, label.Parameter, out _, out var cy);
      var line = new Eto.Drawing.LineF(frame.Left, cy.ToSingle(), frame.Right, cy.ToSingle());
      graphics.DrawLine(pen, line);
      graphics.DrawAnchoredText(Eto.Drawing.SystemFonts.Label(fontSize), Eto.Drawing.Colors.Black, label.Text, TextAnchor.CentreRight, line.Start.Move(-2.0f, +0.0f));
    }
  }

  /// <summary>
  /// Saves any existing clip and narrows it to the plot area, intersecting with it if one exists.
  /// Afterwards it restores the saved clip, or resets it when there was none. This keeps the later
  /// border and any caller drawing unclipped by the plot.
  /// </summary>
  private void DrawFunctions(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF frame, UI.Grid.OrthoGrid grid)
  {
    var clip = graphics.ClipBounds;
    if (clip.IsEmpty)
    {
      graphics.SetClip(frame);
    }
    else
    {
      graphics.SetClip(Eto.Drawing.RectangleF.Intersect(clip, frame));
    }

    foreach (var f in Functions)
    {
      if (f.Discrete)
      {
        DrawFunctionFi(graphics, frame, grid, f);
        continue;
      }

      DrawFunctionFx(graphics, frame, grid, f);
    }

    if (clip.IsEmpty)
    {
      graphics.ResetClip();
    }
    else
    {
      graphics.SetClip(clip);
    }
  }

  /// <summary>
  /// Samples each domain at about one point per horizontal pixel it spans. For example, a domain
  /// mapped to 300 px gets 300 samples.
  /// </summary>
  private void DrawFunctionFx(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF frame, UI.Grid.OrthoGrid grid, Fx f)
  {
    foreach (var domain in f.Domains)
    {
      grid.GridToControl(domain.Item1, 0.0, out var gx0, out _);
      grid.GridToControl(domain.Item2, 0.0, out var gxz, out _);
      var xs = domain.Item1.ArrayTo(domain.Item2, (int)(gxz - gx0));
      var ys = xs.Convert(t => f.Map(t));
      var ps = new List<Eto.Drawing.PointF>(xs.Length);
      Eto.Drawing.PointF p0 = new(float.NaN, float.NaN);
      Eto.Drawing.PointF pz = new(float.NaN, float.NaN);
      // Flushes the current run of points. Two or more points are drawn as a polyline, and a
      // Filled curve first gets a translucent fill down to the y = 0 line. A dot marks the run's
      // first and last points when they lie horizontally inside the frame. The state is then reset
      // for the next run.
      void Finish()
      {
        if (ps.Count > 1)
        {
          if (f.Filled)
          {
            var pe = new List<Eto.Drawing.PointF>(ps);
            grid.GridToControl(0, 0, out _, out var cy0);
            pe.Add(new(pe.Last().X, cy0.ToSingle()));
            pe.Add(new(pe[0].X, cy0.ToSingle()));
            using var path = new Eto.Drawing.GraphicsPath();
            path.AddLines(pe);
            path.CloseFigure();
            graphics.FillMotif(path, Eto.Drawing.MotifFlavour.Lines, Eto.Drawing.MotifStrength.Medium, f.Colour.WithA(f.Colour.A * 0.2f));
          }

          using var pen = f.Edge.ToPen();
          graphics.DrawLines(pen, ps);
        }

        if (!float.IsNaN(p0.X) && p0.X >= frame.Left && p0.X <= frame.Right)
        {
          graphics.FillCircle(f.Edge.Colour, new(p0, f.Edge.Width * 1.5f));
        }

        if (!float.IsNaN(pz.X) && pz.X >= frame.Left && pz.X <= frame.Right)
        {
          graphics.FillCircle(f.Edge.Colour, new(pz, f.Edge.Width * 1.5f));
        }

        ps.Clear();
        p0 = new(float.NaN, float.NaN);
        pz = new(float.NaN, float.NaN);
      }

      for (int i = 0; i < xs.Length; i++)
      {
        var y = ys[i];
        // A NaN value ends the current run, so undefined regions become gaps instead of joined
        // lines.
        if (double.IsNaN(y))
        {
          Finish();
          continue;
        }

        grid.GridToControl(xs[i], y, out var cx, out var cy);
        // Clamps y to within about ten frame heights above and below. This stops near-pole values
        // from producing extreme coordinates, and the clip hides the overshoot.
        cy = cy.Clip(frame.Y - 10.0f * frame.Height, frame.Y + 11.0f * frame.Height);
        pz = new(cx.ToSingle(), cy.ToSingle());
        // p0 is set only at the start of each run. pz always follows the latest point, so Finish
        // can mark both ends.
        if (float.IsNaN(p0.X))
        {
          p0 = pz;
        }

        ps.Add(pz);
      }

      // Flushes the final run of each domain, since the loop only calls Finish when it meets NaN.
      Finish();
    }
  }

  /// <summary>
  /// Truncates the domain ends to integers and evaluates the map at each integer. Each value x
  /// becomes a horizontal segment from x to x + 1 at height f(x), giving two points per sample.
  /// Joined together, these form a staircase.
  /// </summary>
  private void DrawFunctionFi(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF frame, UI.Grid.OrthoGrid grid, Fx f)
  {
    foreach (var domain in f.Domains)
    {
      var t0 = (int)domain.Item1;
      var tz = (int)domain.Item2;
      grid.GridToControl(t0, 0.0, out var gx0, out _);
      grid.GridToControl(tz, 0.0, out var gxz, out _);
      var xs = t0.ArrayTo(tz + 1);
      var ys = xs.Convert(i => f.Map(i));
      var ps = new Eto.Drawing.PointF[xs.Length * 2];
      for (int i = 0; i < xs.Length; i++)
      {
        grid.GridToControl(xs[i], ys[i], out var cx0, out var cy0);
        grid.GridToControl(xs[i] + 1, 0.0, out var cxz, out _);
        ps[2 * i + 0] = new((float)cx0, (float)cy0);
        ps[2 * i + 1] = new((float)cxz, (float)cy0);
      }

      if (ps.Length > 1)
      {
        if (f.Filled)
        {
          // The fill closes the staircase down to the y = 0 line, like the continuous fill.
          var pswf = new List<Eto.Drawing.PointF>(ps);
          grid.GridToControl(0, 0, out _, out var cy0);
          pswf.Add(new(pswf.Last().X, cy0.ToSingle()));
          pswf.Add(new(pswf[0].X, cy0.ToSingle()));
          using var path = new Eto.Drawing.GraphicsPath();
          path.AddLines(pswf);
          path.CloseFigure();
          graphics.FillMotif(path, Eto.Drawing.MotifFlavour.Lines, Eto.Drawing.MotifStrength.Medium, f.Colour.WithA(f.Colour.A * 0.2f));
        }

        using var pen = f.Edge.ToPen();
        {
          graphics.DrawLines(pen, ps);
        }
      }
    }
  }
}
