/*
 * Wraps a continuous statistical distribution as two graphable functions: its density and its
 * cumulative distribution. Both return NaN outside the distribution's [Minimum, Maximum] range and
 * report that range as holes. The density also marks support edges as poles for the Beta, Gamma,
 * Chi, ChiSquare, Weibull and Pareto types, and it integrates through differences of the
 * cumulative function. Both store only the distribution. The reader constructors pass through the
 * main constructors, so the same type check applies to loaded data.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using Pole = Grasshopper2.Types.Functions.Pole;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-3180-4D2B-845E-3DAA4625678E")]
  public class ProbabilityDensityFunction : FunctionWithCaching
  {
    /// <summary>
    /// Pole list filled on the first call to Poles and returned unchanged after that. It does not
    /// depend on the x0, x1 window.
    /// </summary>
    private Pole[] _poles;
    public ProbabilityDensityFunction(ContinuousDistribution distribution) : base(_name)
    {
      // A distribution of type None is rejected, so Distribution always has a concrete type.
      if (distribution.Type == DistributionType.None)
        throw new ArgumentNullException(nameof(distribution));
      Distribution = distribution;
    }

    public override void Store(IWriter writer)
    {
      writer.Storable("distribution", Distribution);
    }
    public ProbabilityDensityFunction(IReader reader) : this(reader.Storable<ContinuousDistribution>("distribution"))
    {
    }

    public ContinuousDistribution Distribution { get; }

    public override Pole[] Poles(double x0, double x1)
    {
      Pole[] poles = _poles;
      if (poles != null) return poles;
      switch (Distribution.Type)
      {
        case DistributionType.Beta:
          // Beta has both support ends marked as poles.
          return AssignPoles(Distribution.Minimum, Distribution.Maximum);
        case DistributionType.Gamma:
        case DistributionType.Chi:
        case DistributionType.ChiSquare:
          // For these types only the lower end of the support is marked.
          return AssignPoles(Distribution.Minimum);
        case DistributionType.Weibull:
          return AssignPoles(Distribution.Minimum);
        case DistributionType.Pareto:
          return AssignPoles(Distribution.Minimum);
      }
      // Any other type gets an empty list, which is cached as well.
      return _poles = Array.Empty<Pole>();
    }
    private Pole[] AssignPoles(params double[] poles)
    {
      // The converted array is stored in _poles before it is returned, and that is what lets later
      // calls hit the cache.
      return _poles = poles.Convert(p => new Pole(p));
    }

    public override Interval[] Holes(double x0, double x1)
    {
      // A side counts as bounded only when its limit lies strictly inside the extreme finite
      // double values.
      bool lowerBounded = Distribution.Minimum > double.MinValue;
      bool upperBounded = Distribution.Maximum < double.MaxValue;
      // The four factories are ordered as both bounded, lower only, upper only, neither. Each hole
      // runs from a bound out to the extreme double on that side.
      return Maths.DoubleIf(lowerBounded, upperBounded, () => new[]
      {
        new Interval(double.MinValue, Distribution.Minimum),
        new Interval(Distribution.Maximum, double.MaxValue)
      }, () => new[]
      {
        new Interval(double.MinValue, Distribution.Minimum)
      }, () => new[]
      {
        new Interval(Distribution.Maximum, double.MaxValue)
      }, () => Array.Empty<Interval>());
    }

    #region function implementation
    public override double Y(double x)
    {
      // Outside the support the density is NaN rather than 0, which matches the holes reported
      // above.
      if (x < Distribution.Minimum || x > Distribution.Maximum) return double.NaN;
      return Distribution.ProbabilityAt(x);
    }
    public override double Integrate(double x0, double x1)
    {
      // Area under the density from x0 to x1, computed as CDF(x1) - CDF(x0). If x1 < x0 the result
      // is negative.
      double a0 = Distribution.CumulativeAt(x0);
      double a1 = Distribution.CumulativeAt(x1);
      return a1 - a0;
    }
    #endregion

    private static readonly Nomen _name = new Nomen("PDF", "Probability density function of a statistical distribution.", "Functions", "Polynomial", 2, Rank.Normal);
  }

  #region CDF

  [IoId("00000000-2AC2-4843-A1A5-5664053A23D1")]
  public class CumulativeDensityFunction : FunctionWithCaching
  {
    public CumulativeDensityFunction(ContinuousDistribution distribution) : base(_name)
    {
      if (distribution.Type == DistributionType.None)
        throw new ArgumentNullException(nameof(distribution));
      Distribution = distribution;
    }

    public override void Store(IWriter writer)
    {
      writer.Storable("distribution", Distribution);
    }

    public CumulativeDensityFunction(IReader reader)
      : this(reader.Storable<ContinuousDistribution>("distribution"))
    {
    }

    public ContinuousDistribution Distribution { get; }

    public override Interval[] Holes(double x0, double x1)
    {
      bool lowerBounded = Distribution.Minimum > double.MinValue;
      bool upperBounded = Distribution.Maximum < double.MaxValue;
      return Maths.DoubleIf(lowerBounded, upperBounded, () => new[]
      {
        new Interval(double.MinValue, Distribution.Minimum),
        new Interval(Distribution.Maximum, double.MaxValue)
      }, () => new[]
      {
        new Interval(double.MinValue, Distribution.Minimum)
      }, () => new[]
      {
        new Interval(Distribution.Maximum, double.MaxValue)
      }, () => Array.Empty<Interval>());
    }

    #region function implementation
    public override double Y(double x)
    {
      // Outside the support the result is NaN, not 0 or 1.
      if (x < Distribution.Minimum || x > Distribution.Maximum) return double.NaN;
      return Distribution.CumulativeAt(x);
    }
    #endregion

    private static readonly Nomen _name = new Nomen("CDF", "Cumulative density function of a statistical distribution.", "Functions", "Polynomial", 2, Rank.Normal);
  }
  #endregion
}
