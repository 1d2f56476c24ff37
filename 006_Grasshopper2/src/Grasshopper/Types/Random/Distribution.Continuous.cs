using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Grasshopper.Extensions;

using GrasshopperIO;

using Math = System.Math;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Interpolation;
using Rhino.Geometry;

namespace Grasshopper.Types.Random;

/// <summary>
/// Represents a univariate distribution.
/// </summary>
[IoId("00000000-B4A7-4E81-8C71-899D55D0E8AD")]
public struct ContinuousDistribution : IStorable
{
  #region Constants

  /// <summary>
  /// The smallest interval length suggested for blending distributions.
  /// </summary>
  public const double MinimumSuggestedInterval = 1e-12;

  /// <summary>
  /// The type is archived as an integer, so renumbering DistributionType changes what existing
  /// archives read back as.
  /// </summary>
  private const string IoTypeKey = "type";

  #endregion

  #region Static Members

  /// <summary>
  /// Attempts to adjust a <paramref name="x0"/> and <paramref name="x1"/> interval so that it has a suggested minimum interval.
  /// This is important when blending distributions as blending intervals of zero length is not permitted. In most cases it
  /// makes sense to just sample a distribution in a given engine, but if that isn't possible, the suggested short-circuit
  /// is to blend distributions for a single value, but if <paramref name="x0"/> is equal to <paramref name="x1"/>, this function
  /// will adjust the min and max to have a small, but nonzero, difference.
  /// </summary>
  /// <param name="x0">Minimum of interval to adjust (out).</param>
  /// <param name="x1">Maximum of interval to adjust (out).</param>
  public static bool AdjustInterval(ref double x0, ref double x1)
  {
    // Equal ends are accepted; only a reversed interval throws.
    if (x0 > x1)
      throw new ArgumentException($"The '{nameof(ContinuousDistribution)}.{nameof(AdjustInterval)}' method may only be invoked with a non-decreasing interval.");

    // The delta is positive only when the interval is shorter than the minimum. For example, x0 =
    // x1 = 2 gives delta 1e-12 and the interval [2 - 5e-13, 2 + 5e-13]. Longer intervals return
    // false and stay untouched.
    var delta = MinimumSuggestedInterval - (x1 - x0);

    if (delta <= 0.0)
      return false;

    x0 = x0 - 0.5 * delta;
    x1 = x1 + 0.5 * delta;

    return true;
  }

  /// <summary>
  /// Gets the unit uniform distribution from 0 - 1.
  /// </summary>
  public static ContinuousDistribution UnitInterval => CreateUniform(0.0, 1.0);

  /// <summary>
  /// Creates a new uniform distribution.
  /// </summary>
  public static ContinuousDistribution CreateUniform(double lower, double upper)
  {
    // Sorting lets reversed bounds still produce a valid uniform.
    Maths.Sort(ref lower, ref upper);

    return new ContinuousDistribution(DistributionType.Uniform, lower, upper);
  }

  /// <summary>
  /// Creates a new triangular distribution.
  /// </summary>
  public static ContinuousDistribution CreateTriangular(double lower, double mode, double upper)
  {
    Maths.Sort(ref lower, ref upper);
    // The mode is forced inside the bounds; (0, 5, 2) becomes lower 0, mode 2, upper 2. Storage
    // order is A = lower, B = mode, C = upper.
    mode = mode.Clip(lower, upper);

    return new ContinuousDistribution(DistributionType.Triangular, lower, mode, upper);
  }

  /// <summary>
  /// Creates a new Wigner semi-circle distribution. Note that for this distribution to be symmetric, i.e., to have a mean
  /// that is equal to the mode, it must be the (average of) the min/max limits. Therefore, even if you modify the resulting
  /// struct, do not change the limits to something other than this (average) semi-diameter.
  /// </summary>
  public static ContinuousDistribution CreateWignerSemiCircle(double lower, double upper)
  {
    // The bounds are sorted so Minimum and Maximum come out ordered. The midpoint used as mean,
    // mode and median is unchanged by the swap.
    Maths.Sort(ref lower, ref upper);

    return new ContinuousDistribution(DistributionType.Wigner, lower, upper);
  }

  /// <summary>
  /// Creates a new normal distribution.
  /// </summary>
  public static ContinuousDistribution CreateNormal(double mean, double deviation) => new ContinuousDistribution(DistributionType.Normal, mean, deviation);

  /// <summary>
  /// Creates a new folded normal distribution, which is defined as the absolute value of a regular normal distribution.
  /// </summary>
  public static ContinuousDistribution CreateFoldedNormal(double mean, double deviation) => new ContinuousDistribution(DistributionType.FoldedNormal, mean, deviation);

  /// <summary>
  /// Creates a new chi distribution.
  /// </summary>
  public static ContinuousDistribution CreateChi(double degreesOfFreedom) => new ContinuousDistribution(DistributionType.Chi, degreesOfFreedom);

  /// <summary>
  /// Creates a new chi-squared distribution.
  /// </summary>
  public static ContinuousDistribution CreateChiSquare(double degreesOfFreedom) => new ContinuousDistribution(DistributionType.ChiSquare, degreesOfFreedom);

  /// <summary>
  /// Creates a new Cauchy distribution.
  /// </summary>
  public static ContinuousDistribution CreateCauchy(double location, double scale) => new ContinuousDistribution(DistributionType.Cauchy, location, scale);

  /// <summary>
  /// Creates a new Laplace distribution.
  /// </summary>
  public static ContinuousDistribution CreateLaplace(double location, double scale) => new ContinuousDistribution(DistributionType.Laplace, location, scale);

  /// <summary>
  /// Creates a new Weibull distribution.
  /// </summary>
  public static ContinuousDistribution CreateWeibull(double shape, double scale) => new ContinuousDistribution(DistributionType.Weibull, shape, scale);

  /// <summary>
  /// Creates a new Rayleigh distribution.
  /// </summary>
  public static ContinuousDistribution CreateRayleigh(double scale) => new ContinuousDistribution(DistributionType.Rayleigh, scale);

  /// <summary>
  /// Creates a new Student's T-distribution.
  /// </summary>
  public static ContinuousDistribution CreateStudentT(double location, double scale, double degreesOfFreedom) => new ContinuousDistribution(DistributionType.StudentT, location, scale, degreesOfFreedom);

  /// <summary>
  /// Creates a new Pareto distribution.
  /// </summary>
  public static ContinuousDistribution CreatePareto(double shape, double scale) => new ContinuousDistribution(DistributionType.Pareto, shape, scale);

  /// <summary>
  /// Creates a new Gompertz distribution.
  /// </summary>
  public static ContinuousDistribution CreateGompertz(double shape, double scale) => new ContinuousDistribution(DistributionType.Gompertz, shape, scale);

  /// <summary>
  /// Creates a new Beta function.
  /// </summary>
  public static ContinuousDistribution CreateBeta(double a, double b) => new ContinuousDistribution(DistributionType.Beta, a, b);

  /// <summary>
  /// Creates a new Gamma function.
  /// </summary>
  public static ContinuousDistribution CreateGamma(double shape, double rate) => new ContinuousDistribution(DistributionType.Gamma, shape, rate);

  /// <summary>
  /// Creates a new U-Power distribution.
  /// </summary>
  public static ContinuousDistribution CreateUPower(double lower, double upper, int power) => new ContinuousDistribution(DistributionType.UPower, lower, upper, k: power);

  /// <summary>
  /// Creates a new Irwin-Hall distribution.
  /// </summary>
  public static ContinuousDistribution CreateIrwinHall(int valence) => new ContinuousDistribution(DistributionType.IrwinHall, k: valence);

  /// <summary>
  /// Creates a new Erlang distribution.
  /// </summary>
  public static ContinuousDistribution CreateErlang(int shape, double rate) => new ContinuousDistribution(DistributionType.Erlang, rate, k: shape);

  /// <summary>
  /// Creates a new LogNormal distribution.
  /// </summary>
  public static ContinuousDistribution CreateLogNormal(double mu, double sigma) => new ContinuousDistribution(DistributionType.LogNormal, mu, sigma);

  /// <summary>
  /// Samples a symmetrical Dirichlet (i.e., 2-simplex) distribution.
  /// </summary>
  public static Point2d[] CreateDirichlet2DSampling(int count, double alpha, System.Random engine) =>
    CreateDirichlet2DSampling(count, (alpha, alpha, alpha), engine);

  /// <summary>
  /// Samples a non-symmetrical Dirichlet (i.e., 2-simplex) distribution.
  /// </summary>
  public static Point2d[] CreateDirichlet2DSampling(int count, (double a0, double a1, double a2) alpha, System.Random engine)
  {
    if (engine is null) throw new ArgumentNullException(nameof(engine));

    var points = new Point2d[count];
    var param = new[]
    {
      alpha.a0, alpha.a1, alpha.a2
    };

    for (var i = 0; i < count; i++)
    {
      // Dirichlet components sum to 1, so the dropped last component is implied. 2D points satisfy
      // x, y >= 0 and x + y <= 1.
      var sample = MathNet.Numerics.Distributions.Dirichlet.Sample(engine, param);
      points[i] = new Point2d(sample[0], sample[1]);
    }

    return points;
  }

  /// <summary>
  /// Samples a symmetrical Dirichlet (i.e., 3-simplex) distribution.
  /// </summary>
  public static Point3d[] CreateDirichlet3DSampling(int count, double alpha, System.Random engine) =>
    CreateDirichlet3DSampling(count, (alpha, alpha, alpha, alpha), engine);

  /// <summary>
  /// Samples a non-symmetrical Dirichlet (i.e., 3-simplex) distribution.
  /// </summary>
  public static Point3d[] CreateDirichlet3DSampling(int count, (double a0, double a1, double a2, double a3) alpha, System.Random engine)
  {
    if (engine is null) throw new ArgumentNullException(nameof(engine));

    var points = new Point3d[count];
    var param = new[]
    {
      alpha.a0, alpha.a1, alpha.a2, alpha.a3
    };

    for (var i = 0; i < count; i++)
    {
      // As in the 2D case, the fourth component is dropped. Points fill the tetrahedron x, y, z >=
      // 0 with x + y + z <= 1.
      var sample = MathNet.Numerics.Distributions.Dirichlet.Sample(engine, param);
      points[i] = new Point3d(sample[0], sample[1], sample[2]);
    }

    return points;
  }

  #endregion

  #region Constructors

  /// <summary>
  /// Initializes a new instance of the <see cref="T:Grasshopper.Types.Random.ContinuousDistribution" /> struct.
  /// </summary>
  private ContinuousDistribution(DistributionType type, double a = 0.0, double b = 0.0, double c = 0.0, int k = 0)
  {
    // Only even DistributionType values are accepted here; odd values are rejected.
    if ((int)type % 2 != 0)
      throw new ArgumentException("Distribution type must be a continuous one.");

    Type = type;

    A = a;
    B = b;
    C = c;
    K = k;

    // Every member is assigned before HarvestProperties runs, as a struct constructor requires.
    // These values remain wherever harvesting fails.
    Minimum = double.NegativeInfinity;
    Maximum = double.PositiveInfinity;
    Mode = double.NaN;
    Mean = double.NaN;
    Median = double.NaN;
    Variance = double.NaN;
    Deviation = double.NaN;
    Entropy = double.NaN;
    Skewness = double.NaN;

    PDF = null;
    CDF = null;

    // Statistics and the PDF and CDF delegates are taken once from a distribution built on the
    // default engine. The delegates keep that instance alive.
    HarvestProperties(Create());
  }

  #endregion

  #region Public Properties

  /// <summary>
  /// Gets a value indicating the type of this distribution.
  /// </summary>
  public DistributionType Type { get; }

  #endregion

  #region Internals

  private double A { get; }

  private double B { get; }

  private double C { get; }

  private int K { get; }

  /// <summary>
  /// Factory method for MathNet distribution instances.
  /// </summary>
  private IContinuousDistribution Create(System.Random random = null)
  {
    // With no engine supplied, a fixed seed of 0 is used, so repeated calls without an engine
    // produce the same sequence.
    if (random is null)
      random = Maths.PseudoRandom.CreateRandomEngine(Maths.Engine.Xoshiro256, 0);

    switch (Type)
    {
      case DistributionType.Beta:
        return new MathNet.Numerics.Distributions.Beta(A, B, random);

      case DistributionType.Cauchy:
        return new MathNet.Numerics.Distributions.Cauchy(A, B, random);

      case DistributionType.Chi:
        return new MathNet.Numerics.Distributions.Chi(A, random);

      case DistributionType.ChiSquare:
        return new MathNet.Numerics.Distributions.ChiSquared(A, random);

      case DistributionType.Erlang:
        return new MathNet.Numerics.Distributions.Erlang(K, A, random);

      case DistributionType.FoldedNormal:
        return new DistributionFoldedNormal(A, B, random);

      case DistributionType.Gamma:
        return new MathNet.Numerics.Distributions.Gamma(A, B, random);

      case DistributionType.Gompertz:
        return new DistributionGompertz(A, B, random);

      case DistributionType.IrwinHall:
        return new DistributionIrwinHall(K, random);

      case DistributionType.Laplace:
        return new MathNet.Numerics.Distributions.Laplace(A, B, random);

      case DistributionType.LogNormal:
        return new MathNet.Numerics.Distributions.LogNormal(A, B, random);

      case DistributionType.Normal:
        return new MathNet.Numerics.Distributions.Normal(A, B, random);

      case DistributionType.Pareto:
        // MathNet's Pareto takes scale first. B is passed before A because A holds the shape.
        return new MathNet.Numerics.Distributions.Pareto(B, A, random);

      case DistributionType.Rayleigh:
        return new MathNet.Numerics.Distributions.Rayleigh(A, random);

      case DistributionType.StudentT:
        return new MathNet.Numerics.Distributions.StudentT(A, B, C, random);

      case DistributionType.Triangular:
        // MathNet's Triangular takes (lower, upper, mode), while this struct stores mode in B and
        // upper in C.
        return new MathNet.Numerics.Distributions.Triangular(A, C, B, random);

      case DistributionType.Uniform:
        return new MathNet.Numerics.Distributions.ContinuousUniform(A, B, random);

      case DistributionType.UPower:
        return new DistributionUPower(A, B, K, random);

      case DistributionType.Weibull:
        return new MathNet.Numerics.Distributions.Weibull(A, B, random);

      case DistributionType.Wigner:
        return new DistributionWigner(A, B, random);

      default:
        throw new InvalidOperationException($"'{Type}' is not a known continuous distribution.");

    }
  }

  /// <summary>
  /// Retrieves distribution properties.
  /// </summary>
  private void HarvestProperties(IContinuousDistribution distribution)
  {
    // Each property is read in its own try, so a member that throws loses only its own value.
    try { Minimum = distribution.Minimum; }
    catch { Minimum = double.NegativeInfinity; }

    try { Maximum = distribution.Maximum; }
    catch { Maximum = double.PositiveInfinity; }

    try { Mode = distribution.Mode; }
    catch { Mode = double.NaN; }

    try { Mean = distribution.Mean; }
    catch { Mean = double.NaN; }

    try { Median = distribution.Median; }
    catch { Median = double.NaN; }

    try { Entropy = distribution.Entropy; }
    catch { Entropy = double.NaN; }

    try { Variance = distribution.Variance; }
    catch { Variance = double.NaN; }

    try { Deviation = distribution.StdDev; }
    catch { Deviation = double.NaN; }

    try { Skewness = distribution.Skewness; }
    catch { Skewness = double.NaN; }

    try { PDF = distribution.Density; }
    catch { PDF = null; }

    try { CDF = distribution.CumulativeDistribution; }
    catch { PDF = null; }
  }

  #endregion

  #region Public Members

  /// <summary>
  /// Gets the distribution's minimum value.
  /// </summary>
  public double Minimum { get; private set; }

  /// <summary>
  /// Gets the distribution's maximum value.
  /// </summary>
  public double Maximum { get; private set; }

  /// <summary>
  /// Gets the distribution's mode, i.e., its most frequently occurring value.
  /// </summary>
  public double Mode { get; private set; }

  /// <summary>
  /// Gets the distribution's mean.
  /// </summary>
  public double Mean { get; private set; }

  /// <summary>
  /// Gets the distribution's median.
  /// </summary>
  public double Median { get; private set; }

  /// <summary>
  /// Gets the distribution's variance.
  /// </summary>
  public double Variance { get; private set; }

  /// <summary>
  /// Gets the distribution's standard deviation.
  /// </summary>
  public double Deviation { get; private set; }

  /// <summary>
  /// Gets the distribution's entropy.
  /// </summary>
  public double Entropy { get; private set; }

  /// <summary>
  /// Gets the distribution's skewness.
  /// </summary>
  public double Skewness { get; private set; }

  /// <summary>
  /// Gets the distribution's PDF, i.e. its probability density function.
  /// </summary>
  /// <remarks>
  /// This method might be unavailable or less efficient than calling the Density function directly on a MathNet distribution.
  /// </remarks>
  private Func<double, double> PDF { get; set; }

  /// <summary>
  /// Gets the distribution's CDF, i.e. its cumulative distribution function.
  /// </summary>
  /// <remarks>
  /// This method might be unavailable or less efficient than calling the CDF function directly on a MathNet distribution.
  /// </remarks>
  private Func<double, double> CDF { get; set; }

  /// <summary>
  /// Returns a <see cref="T:System.String" /> that represents the current <see cref="T:Grasshopper.Types.Random.ContinuousDistribution" />.
  /// </summary>
  /// <returns>A <see cref="T:System.String" /> that represents the current <see cref="T:Grasshopper.Types.Random.ContinuousDistribution" />.</returns>
  public override string ToString()
  {
    var family = string.Empty;
    var parameters = string.Empty;

    switch (Type)
    {
      case DistributionType.Uniform:
        family = "Uniform";
        parameters = $"min:{A:0.00}, max:{B:0.00}";
        break;

      case DistributionType.Triangular:
        family = "Triangular";
        parameters = $"min:{A:0.00}, mode:{B:0.00}, max:{C:0.00}";
        break;

      case DistributionType.Wigner:
        family = "Wigner";
        parameters = $"min:{A:0.00}, max:{B:0.00}";
        break;

      case DistributionType.Normal:
        family = "Normal";
        parameters = $"mean:{A:0.00}, dev:{B:0.00}";
        break;

      case DistributionType.FoldedNormal:
        family = "Folded-Normal";
        parameters = $"mean:{A:0.00}, dev:{B:0.00}";
        break;

      case DistributionType.IrwinHall:
        family = "Irwin-Hall";
        parameters = $"n:{K}";
        break;

      case DistributionType.LogNormal:
        family = "Log-Normal";
        parameters = $"shape:{A:0.00}, scale:{B:0.00}";
        break;

      case DistributionType.Chi:
        family = "Chi";
        parameters = $"dof:{A:0.00}";
        break;

      case DistributionType.ChiSquare:
        family = "Chi²";
        parameters = $"dof:{A:0.00}";
        break;

      case DistributionType.Beta:
        family = "Beta";
        parameters = $"a:{A:0.00}, b:{B:0.00}";
        break;

      case DistributionType.Gamma:
        family = "Gamma";
        parameters = $"shape:{A:0.00}, rate:{B:0.00}";
        break;

      case DistributionType.UPower:
        family = "U-Power";
        parameters = $"min:{A:0.00}, max:{B:0.00}, pow:{K}";
        break;

      case DistributionType.Cauchy:
        family = "Cauchy";
        parameters = $"mode:{A:0.00}, scale:{B:0.00}";
        break;

      case DistributionType.Laplace:
        family = "Laplace";
        parameters = $"mode:{A:0.00}, scale:{B:0.00}";
        break;

      case DistributionType.Pareto:
        family = "Pareto";
        parameters = $"shape:{A:0.00}, scale:{B:0.00}";
        break;

      case DistributionType.Weibull:
        family = "Weibull";
        parameters = $"shape:{A:0.00}, scale:{B:0.00}";
        break;

      case DistributionType.Erlang:
        family = "Erlang";
        parameters = $"shape:{K}, rate:{A:0.00}";
        break;

      case DistributionType.Gompertz:
        family = "Gompertz";
        parameters = $"shape:{A:0.00}, rate:{B:0.00}";
        break;

      case DistributionType.Rayleigh:
        family = "Rayleigh";
        parameters = $"scale:{A:0.00}";
        break;

      case DistributionType.StudentT:
        family = "Student-T";
        parameters = $"mode:{A:0.00}, scale:{B:0.00}, dof:{C:0.00}";
        break;

      default:
        family = Type.ToString();
        parameters = "???";
        break;
    }

    return $"{family}({parameters})";
  }

  /// <summary>
  /// Evalutes the CDF (i.e. the distribution's cumulative distribution function).
  /// </summary>
  /// <remarks>
  /// This method might be unavailable or less efficient than calling the CDF function directly on a MathNet distribution.
  /// </remarks>
  public double CumulativeAt(double x) => CDF is null ? double.NaN : CDF(x);

  /// <summary>
  /// Evaluates the MathNet <see cref="MathNet.Numerics.Distributions.IDistribution.Density(double)"/>.
  /// </summary>
  /// <remarks>
  /// This method might be unavailable or less efficient than calling the Density function directly on a MathNet distribution.
  /// </remarks>
  public double ProbabilityAt(double x) => PDF is null ? double.NaN : PDF(x);

  /// <summary>
  /// Creates a sampling of the current distribution by repeatedly calling
  /// the distribution's <see cref="MathNet.Numerics.Distributions.IContinuousDistribution.Sample"/>
  /// method.
  /// </summary>
  public double[] CreateSampling(System.Random random, int count)
  {
    // Zero returns an empty array without building a distribution.
    if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));

    if (count == 0)
      return Array.Empty<double>();

    // A fresh distribution is built per call with the caller's engine. A null engine falls back to
    // seed 0, so such calls return identical samples.
    var distribution = Create(random);
    var samples = new double[count];
    distribution.Samples(samples);

    return samples;
  }

  /// <summary>
  /// Guesses what the interesting domain of this continuous distribution is.
  /// </summary>
  public (double min, double max) GetRelevantInterval()
  {
    switch (Type)
    {
      case DistributionType.Beta:
      case DistributionType.Gamma:
        return (0.0, 1.0);

      case DistributionType.Normal:
      case DistributionType.Cauchy:
      case DistributionType.Laplace:
      case DistributionType.StudentT:
        // The window is always 4 wide, shifted by a logistic of the mode. For Mode = 0: h = 0.5, l
        // = -2, giving (-2, 2). A NaN mode yields a NaN window.
        var h = Maths.Logistic(0.25 * Mode);
        var l = Mode - 3.5 * h - 0.25;

        return (l, l + 4.0);

      case DistributionType.FoldedNormal:
        // Absolute values keep the upper end non-negative for negative parameters. Mean 1 and
        // deviation 2 give (0, 7).
        return (0.0, Math.Abs(A) + 3.0 * Math.Abs(B));

      case DistributionType.IrwinHall:
        // The window is centred on K/2, the mean of a sum of K unit uniforms. K = 4 gives (0, 4).
        return (0.5 * K - 2.0, 0.5 * K + 2.0);

      case DistributionType.LogNormal:
      case DistributionType.Chi:
      case DistributionType.ChiSquare:
      case DistributionType.Weibull:
      case DistributionType.Erlang:
      case DistributionType.Gompertz:
      case DistributionType.Rayleigh:
        return (0.0, 3.0);

      case DistributionType.Pareto:
        return (0.0, 1.5);

      case DistributionType.Uniform:
      case DistributionType.Triangular:
      case DistributionType.Wigner:
      case DistributionType.UPower:
        // The support is padded by 5% on each side; [0, 10] gives [-0.5, 10.5].
        var range = Maximum - Minimum;
        return (Minimum - 0.05 * range, Maximum + 0.05 * range);

      default:
        return (-2.0, 2.0);
    }
  }

  /// <summary>
  /// Returns evaluated graph preview points for the distribution's PDF (Probability Distribution Function).
  /// </summary>
  public void GetPdfPreview(int samples, out double[] x, out double[] y) => GetPdfPreview(samples, GetRelevantInterval(), out x, out y);

  /// <summary>
  /// Returns evaluated graph preview points for the distribution's PDF (Probability Distribution Function).
  /// </summary>
  public void GetPdfPreview(int samples, (double min, double max) interval, out double[] x, out double[] y)
  {
    // The struct is copied into a local because a lambda in a struct member cannot capture this.
    var me = this;
    x = interval.min.ArrayTo(interval.max, samples);
    y = x.Convert(t => me.ProbabilityAt(t));

    for (var i = 0; i < y.Length; i++)
      y[i] = y[i].Clip(-100.0, 100.0);
  }

  /// <summary>
  /// Returns evaluated graph preview points for the distribution's CDF (Cumulative Distribution Function).
  /// </summary>
  public void GetCdfPreview(int samples, out double[] x, out double[] y) => GetCdfPreview(samples, GetRelevantInterval(), out x, out y);

  /// <summary>
  /// Returns evaluated graph preview points for the distribution's CDF (Cumulative Distribution Function).
  /// </summary>
  public void GetCdfPreview(int samples, (double min, double max) interval, out double[] x, out double[] y)
  {
    // This is the same local copy of the struct for the lambda as in the PDF preview.
    var me = this;
    x = interval.min.ArrayTo(interval.max, samples);
    y = x.Convert(t => me.CumulativeAt(t));
  }

  #endregion

  #region IO

  /// <inheritdoc/>
  public void Store(IWriter writer)
  {
    // Keys and order must match the reader constructor, which passes them straight back into the
    // private constructor.
    writer.Integer32(IoTypeKey, (int) Type);
    writer.Number64("a", A);
    writer.Number64("b", B);
    writer.Number64("c", C);
    writer.Integer32("k", K);
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="T:Grasshopper.Types.Random.ContinuousDistribution" /> struct based on an archive.
  /// </summary>
  public ContinuousDistribution(IReader reader)
    : this
    (
      (DistributionType) reader.Integer32(IoTypeKey),
      reader.Number64("a"),
      reader.Number64("b"),
      reader.Number64("c"),
      reader.Integer32("k")
    )
  {

  }

}
#endregion

#region Abstract random distribution

/// <summary>
/// Base class for implementing new continuous distribution.
/// </summary>
internal abstract class AbstractContinuousDistribution : IContinuousDistribution
{
  #region CDF

  /// <summary>
  /// Number of cumulative probability levels to sample to speed up CDF lookups.
  /// </summary>
  private const int CDFSamples = 512;

  /// <summary>
  /// Cumulative distribution (discretized) value steps.
  /// </summary>
  private const double CDFStep = 1.0 / CDFSamples;

  #endregion 

  /// <summary>
  /// Initializes a new instance of the <see cref="AbstractContinuousDistribution" /> class.
  /// </summary>
  protected AbstractContinuousDistribution
  (
    System.Random random,
    double minimum = 0.0,
    double maximum = double.PositiveInfinity,
    double mean = double.NaN,
    double mode = double.NaN,
    double median = double.NaN,
    double variance = double.NaN,
    double entropy = double.NaN,
    double skewness = 0.0000
  )
  {
    // A null engine falls back to a seed of 0, giving deterministic samples.
    RandomSource = random ?? new System.Random(0);

    Minimum = minimum;
    Maximum = maximum;
    Mean = mean;
    Mode = mode;
    Median = median;
    Variance = variance;
    // A NaN variance, the default, makes StdDev NaN unless a subclass overrides it.
    StdDev = Math.Sqrt(variance);
    Entropy = entropy;
    Skewness = skewness;
  }

  /// <inheritdoc/>
  public virtual double Mean { get; }

  /// <inheritdoc/>
  public virtual double Mode { get; }

  /// <inheritdoc/>
  public virtual double Median { get; }

  /// <inheritdoc/>
  public virtual double Minimum { get; }

  /// <inheritdoc/>
  public virtual double Maximum { get; }

  /// <inheritdoc/>
  public virtual double Variance { get; }

  /// <inheritdoc/>
  public virtual double StdDev { get; }

  /// <inheritdoc/>
  public virtual double Entropy { get; }

  /// <inheritdoc/>
  public virtual double Skewness { get; }

  /// <inheritdoc/>
  public System.Random RandomSource { get; set; }

  /// <inheritdoc/>
  public abstract double Density(double x);

  /// <inheritdoc/>
  public abstract double CumulativeDistribution(double x);

  /// <inheritdoc/>
  public virtual double DensityLn(double x) => Math.Log(Density(x));

  /// <inheritdoc/>
  public double Sample() => Sample(RandomSource);

  /// <inheritdoc/>
  public void Samples(double[] array)
  {
    // The caller's array is filled in place over its full length.
    for (var i = 0; i < array.Length; i++)
      array[i] = Sample(RandomSource);
  }

  /// <inheritdoc/>
  public IEnumerable<double> Samples()
  {
    // This sequence never ends, so callers must limit how many items they take.
    while (true)
      yield return Sample(RandomSource);
  }

  /// <summary>
  /// Samples the distribution, using the CDF (Cumulative Distribution Function) lookup table.
  /// </summary>
  private double Sample(System.Random random)
  {
    var values = CdfInverse;
    var r = random.NextDouble();
    // q is the table bucket for r; r = 0.3 gives q = 153 out of 512.
    var q = (int)(r * CDFSamples);
    var l = values.Length - 1;

    // In the two lowest buckets, bisection over the outer table entries replaces interpolation,
    // where the table is coarsest relative to the tails.
    if (q < 2)
      return ReverseCDF(values[0], values[2], r);

    // This is the same treatment for the top buckets, spanning the last three table entries.
    if (q > l - 2)
      return ReverseCDF(values[l - 2], values[l], r);

    // s is the fractional position inside bucket q, used to interpolate linearly between
    // neighbouring inverse-CDF entries.
    var s = r * CDFSamples - q;
    if (s < 1e-32)
      return values[q];

    var a = values[q];
    var b = values[q + 1];

    return (1.0 - s) * a + s * b;
  }

  #region Helpers

  /// <summary>
  /// Returns a lookup table where the values equal sampled CDF^(-1)(...) cumulative probabilities.
  /// </summary>
  private double[] CdfInverse
  {
    get
    {
      // The table is built lazily and cached. Without locking, concurrent first calls may each
      // build it, but they compute the same values.
      var cache = _cdfInverse;
      if (cache != null)
        return cache;

      ResolveSamplingInterval(out var min, out var max);

      // We have to resolve from the bottom & top below since we need to resolve CDF^(-1)(probability)

      var y0 = CumulativeDistribution(min);
      var y1 = CumulativeDistribution(max);

      // These are 512 evenly spaced probabilities between CDF(min) and CDF(max). The end entries
      // are set to the limits directly, since those are their inverses.
      var values = y0.ArrayTo(y1, CDFSamples);
      values[0] = min;
      values[values.Length - 1] = max;

      for (var i = 1; i < values.Length - 1; i++)
        values[i] = ReverseCDF(min, max, values[i]);

      _cdfInverse = values;

      return values;
    }
  }

  private double[] _cdfInverse;

  private double ReverseCDF(double x0, double x1, double y)
  {
    double x;

    while (true)
    {
      x = 0.5 * x0 + 0.5 * x1;
      // Bisection stops once fewer than 32 representable doubles lie between the ends, so it
      // terminates even when CDF(x) never equals y exactly.
      var n = x0.NumbersBetween(x1);

      if (n < 32)
        return x;

      var cdf = CumulativeDistribution(x);

      if (cdf < y)
        x0 = x;
      else if (cdf > y)
        x1 = x;
      else break;
    }

    return x;
  }

  private void ResolveSamplingInterval(out double min, out double max)
  {
    min = Minimum;
    max = Maximum;

    // Clamp infinite limits to a finite range.

    min = Math.Max(min, -1e+9);
    // The limits are clamped to ±1e9 so the bisection bounds and the table are always finite.
    max = Math.Min(max, 1e+9);
  }

  #endregion
}

#endregion

#region Wigner semi-circle

/// <summary>
/// Wigner semi-circle distribution.
/// </summary>
internal class DistributionWigner : AbstractContinuousDistribution
{
  #region Constructor

  /// <summary>
  /// Initializes a new instance of the <see cref="DistributionWigner"/> class.
  /// </summary>
  public DistributionWigner(double lower, double upper, System.Random random = null)
    : base(random, Math.Min(lower, upper), Math.Max(lower, upper), 0.5 * lower + 0.5 * upper, 0.5 * lower + 0.5 * upper, 0.5 * lower + 0.5 * upper, double.NaN, double.NaN)
  {
    // Equal limits would give zero radius and an infinite PiR2ʹ.
    if (lower.Equals(upper))
      throw new ArgumentException("Lower and upper limit may not be coincident.");

    Radius = 0.5 * Math.Abs(upper - lower);

    // The density is 2/(πR²)·√(R² - x²). For R = 1, the peak at the centre is 2/π ≈ 0.637.
    PiR2ʹ = 1.0 / (Math.PI * Radius * Radius);
  }

  #endregion

  /// <inheritdoc/>
  public override double Variance => 0.25 * Radius * Radius;

  /// <inheritdoc/>
  public override double StdDev => 0.5 * Radius;

  /// <inheritdoc/>
  public override double Entropy => Math.Log(Math.PI * Radius) - 1.0 / 2.0;

  /// <summary>
  /// Gets the distribution's radius; the denominator of the distribution.
  /// </summary>
  public double Radius { get; }

  /// <summary>
  /// Pre-calculated constant.
  /// </summary>
  private double PiR2ʹ { get; }

  /// <inheritdoc />
  public override double Density(double x)
  {
    if (x <= Minimum)
      return 0.0;

    if (x >= Maximum)
      return 0.0;

    // Mean is the midpoint of the limits, so x becomes the offset from the centre, within (-R, R)
    // here.
    x -= Mean;

    var s = Math.Sqrt(Radius * Radius - (x * x));

    return 2.0 * PiR2ʹ * s;
  }

  /// <inheritdoc />
  public override double CumulativeDistribution(double x)
  {
    if (x <= Minimum)
      return 0.0;

    if (x >= Maximum)
      return 1.0;

    x -= Mean;

    var one = x * Math.Sqrt(Radius * Radius - (x * x)) * PiR2ʹ;
    var two = Math.Asin(x / Radius) * (1.0 / Math.PI);

    // At x = -R the result is 0.5 + 0 - 0.5 = 0. At x = R it is 1, matching the guards above.
    return (0.5) + one + two;
  }
}

#endregion

#region Gompertz

internal class DistributionGompertz : AbstractContinuousDistribution
{

  /// <summary>
  /// Initializes a new instance of the <see cref="DistributionGompertz" /> class.
  /// </summary>
  public DistributionGompertz(double shape, double scale, System.Random random = null)
    : base(random, 0.0, double.PositiveInfinity, GompertzMean(shape, scale), GompertzMode(shape, scale), GompertzMedian(shape, scale), GompertzVariance(shape,scale))
  {
    // Scale divides x in Math.Exp(x / n), so zero is rejected.
    if (scale.Equals(0.0))
      throw new ArgumentException("Scale may not be zero.");

    RandomSource = random ?? new System.Random(0);

    Shape = shape;
    Scale = scale;
  }

  private static double GompertzMedian(double shape, double scale)
  {
    var a = shape;
    var b = scale;

    return b * Math.Log(1.0 + Math.Log(2.0) / a);
  }

  private static double GompertzMean(double shape, double scale)
  {
    var a = shape;
    var b = scale;

    return b * Math.Exp(a) * MathNet.Numerics.SpecialFunctions.ExponentialIntegral(a, 1);
  }

  private static double GompertzMode(double shape, double scale)
  {
    var a = shape;
    var b = scale;

    if (a >= 1.0)
      return 0.0;

    return b * Math.Log(1.0 / a);
  }

  private static double GompertzVariance(double shape, double scale) =>
    ((Math.PI * Math.PI) / (6 * scale * scale)) - 2 * (shape / (scale * scale * scale));

  public double Scale { get; }

  public double Shape { get; }

  public override double Density(double x)
  {
    // Negative x returns NaN rather than 0.
    if (x < 0.0)
      return double.NaN;

    var b = Shape;
    var n = Scale;
    var e = Math.Exp(x / n);

    return (b / n) * e * Math.Exp(-b * (e - 1.0));
  }

  public override double CumulativeDistribution(double x)
  {
    var b = Shape;
    var n = Scale;

    return 1.0 - Math.Exp(-b * (Math.Exp(x / n) - 1.0));
  }
}
#endregion

#region U-Power

internal class DistributionUPower : AbstractContinuousDistribution
{
  /// <summary>
  /// Initializes a new instance of the <see cref="DistributionUPower" />.
  /// </summary>
  public DistributionUPower(double lower, double upper, int k, System.Random random = null)
    : base
    (
      random,
      Math.Min(lower, upper),
      Math.Max(lower, upper),
      0.5 * lower + 0.5 * upper,
      0.5 * lower + 0.5 * upper,
      0.5 * lower + 0.5 * upper,
      Math.Pow(0.5 * (upper - lower), 2) * (2 * k + 1) / (2 * k + 3),
      double.NaN
    )
  {
    if (lower.Equals(upper))
      throw new ArgumentException("Lower and upper limit may not be coincident.");

    // This check runs after the base constructor has already used k in the variance.
    if (k < 0)
      throw new ArgumentException("k-power may not be negative.");

    Power = k;
  }

  /// <summary>
  /// Gets the k-power for this U-Power distribution.
  /// </summary>
  public int Power { get; }

  public override double Density(double x)
  {
    var min = Minimum;
    var max = Maximum;
    var k = Power;
    var r = 0.5 * (max - min);
    var c = Mode;

    if (x < min) return 0.0;
    if (x > max) return 0.0;

    // The density is (2k + 1)/(2r)·t^(2k) with t in [-1, 1]. k = 0 gives the uniform 1/(2r).
    var r1 = (2 * k + 1) / (2.0 * r);
    var t = (x - c) / r;

    return r1 * Math.Pow(t, 2 * k);
  }

  public override double CumulativeDistribution(double x)
  {
    var min = Minimum;
    var max = Maximum;
    var k = Power;
    var r = 0.5 * (max - min);
    var c = Mode;

    if (x <= min) return 0.0;
    if (x >= max) return 1.0;

    // The CDF is 0.5·(1 + t^(2k + 1)). The odd exponent keeps the sign, so the left half stays
    // below 0.5; t = -1 gives 0 and t = 1 gives 1.
    var r1 = 1.0 + Math.Pow((x - c) / r, 2 * k + 1);

    return 0.5 * r1;
  }

}
#endregion
