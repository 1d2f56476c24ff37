using System;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using MathNet.Numerics.Distributions;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-40ff-46bd-96e6-2a0545b93721")]
public class StudentTFunction : FunctionWithCaching
{
  private readonly StudentT _student;

  /// <summary>
  /// Constructs a default instance of the T-function.
  /// </summary>
  public StudentTFunction()
    : this(
      mean: 0.0,
      scale: 1.0,
      freedom: 5.0,
      factor: 1.0
    )
  { }

  /// <summary>
  /// Constructs an instance of a Student-T statistical distribution which satisfies a
  /// roughly centered peak at <paramref name="point"/> with given <paramref name="scale"/>
  /// and <paramref name="freedom"/>.
  /// </summary>
  public static StudentTFunction FromPoints(Point2d point, double scale, double freedom)
  {
    // The factor rescales the density so that Y(mean) equals point.Y. For example, a target of 2
    // with a density peak of 0.38 gives a factor of about 5.26.
    double mean = point.X;
    double elevation = StudentMeanElevation(scale, freedom);
    double factor = point.Y / elevation;
    return new StudentTFunction(mean, scale, freedom, factor);
  }

  /// <summary>
  /// Clamps an argument to a small positive minimum.
  /// </summary>
  private static double FixArgument(double a) => Math.Max(a, 1e-12);

  /// <summary>
  /// Computes the 'peak' y-elevation for an unscaled Student-T distribution
  /// centered at zero.
  /// </summary>
  internal static double StudentMeanElevation(double scale, double freedom)
  {
    // Both parameters are clamped to at least 1e-12, so zero or negative UI values still produce a
    // valid distribution here.
    return new StudentT(0.0, FixArgument(scale), FixArgument(freedom)).Density(0.0);
  }

  /// <summary>
  /// Constructs a new function with the specified distribution parameters.
  /// </summary>
  public StudentTFunction(
    double mean,
    double scale,
    double freedom,
    double factor
  )
    : base(_nomen)
  {
    // When either shape parameter is NaN, the mean is forced to NaN so the whole function
    // evaluates to NaN.
    if (double.IsNaN(freedom) || double.IsNaN(scale))
      mean = double.NaN;

    Mean = mean;
    Factor = factor;
    Scale = scale;
    Freedom = freedom;

    // Degrees of freedom are clamped to a small positive minimum.
    _student = new StudentT(mean, scale, FixArgument(freedom));
  }

  public override void Store(IWriter writer)
  {
    writer.Number64("Mean", Mean);
    writer.Number64("Scale", Scale);
    writer.Number64("Factor", Factor);
    // The stored values are the raw ones rather than the clamped ones, and they are read back by
    // name, so the write order does not matter.
    writer.Number64("Freedom", Freedom);
  }

  /// <summary>
  /// Constructs a new function from an <see cref="IReader">archive.</see>
  /// </summary>
  public StudentTFunction(IReader reader) : this(
    mean: reader.Number64("Mean"),
    scale: reader.Number64("Scale"),
    freedom: reader.Number64("Freedom"),
    factor: reader.Number64("Factor")
  )
  { }

  /// <summary>
  /// The smoothed expectation value, or central peak, in the domain of the function.
  /// </summary>
  public double Mean { get; }

  /// <summary>
  /// A vertical scale factor applied to this function.
  /// </summary>
  public double Factor { get; }

  /// <summary>
  /// The scale of the probability distribution in the domain of the function.
  /// </summary>
  public double Scale { get; }

  /// <summary>
  /// The degrees of freedom of the distribution, which affects
  /// how 'fat' the tails of the distribution are at Mean +/- infinity.
  /// </summary>
  public double Freedom { get; }

  public override FunctionUi Ui => new StudentTFunctionUi(this);
  public override double Y(double x) => Factor * _student.Density(x);

  /// <summary>
  /// Selects a default domain for preview graphs.
  /// </summary>
  public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
  {
    x0 = Mean - 4.0;
    x1 = Mean + 4.0;
    // The range runs from 10% below zero to 25% above the peak, so the curve is not drawn touching
    // the frame. Sort handles a negative Factor, which turns the peak into a trough.
    y0 = -0.1 * Y(Mean);
    y1 = 1.25 * Y(Mean);
    Maths.Sort(ref x0, ref x1);
    Maths.Sort(ref y0, ref y1);
  }

  public override double Integrate(double x0, double x1)
  {
    double y0 = _student.CumulativeDistribution(x0);
    double y1 = _student.CumulativeDistribution(x1);
    // The CDF difference is the probability mass in [x0, x1], so scaling it by Factor matches Y.
    return Factor * (y1 - y0);
  }

  private static readonly Nomen _nomen = new("Student-T",
    "The statistical Student-T distribution.", "Functions", "Statistics", 1);
}
