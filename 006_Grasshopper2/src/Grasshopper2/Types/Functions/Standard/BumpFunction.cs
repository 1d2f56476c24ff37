using System;

using Eto.Forms;

using GrasshopperIO;

using Grasshopper2.Extensions;

using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

/// <summary>
/// Represents a collection of additive bumps
/// </summary>
[IoId("00000000-0364-405E-BD1F-67D634A29BD4")]
public sealed class BumpFunction : FunctionWithCaching
{

  static readonly UI.Nomen _nomen = new UI.Nomen(
    "Bumps",
    "A collection of one or more additive bumps.",
    "Functions",
    "Piecewise",
    2);

  /// <summary>
  /// Represents the shape of an individual bump.
  /// </summary>
  public enum BumpShape
  {
    /// <summary>
    /// Rectangular block.
    /// </summary>
    Block,

    /// <summary>
    /// Triangular block.
    /// </summary>
    Triangle,

    /// <summary>
    /// Cosine curve.
    /// </summary>
    Cosine,

    /// <summary>
    /// Normal distribution.
    /// </summary>
    Gaussian
  }

  /// <summary>
  /// Creates a new instance of the function.
  /// </summary>
  public BumpFunction()
    : this(0, BumpShape.Gaussian, new Bump(0, 1, 1), new Bump(4, 1, 1))
  { }

  /// <summary>
  /// Creates a new instance of the function.
  /// </summary>
  /// <param name="baseline">Baseline</param>
  /// <param name="shape">Shape of the bump.</param>
  /// <param name="bumps">Bumps to include in function.</param>
  public BumpFunction(
    double baseline,
    BumpShape shape,
    params Bump[] bumps)
    : base(_nomen)
  {
    Shape = shape;
    Baseline = baseline;
    // The bumps are duplicated so the function's array is not shared with the caller's.
    _bumps = bumps.Duplicate();
  }

  /// <summary>
  /// Deserialisation constructor.
  /// </summary>
  public BumpFunction(IReader reader)
    : base(_nomen)
  {
    Shape = (BumpShape)reader.Integer32("Shape");
    Baseline = reader.Number64("Baseline");
    _bumps = reader.StorableArray<Bump>("Bumps");
  }

  /// <inheritdoc/>
  public override void Store(IWriter writer)
  {
    writer.Integer32("Shape", (int)Shape);
    writer.Number64("Baseline", Baseline);
    writer.StorableArray("Bumps", _bumps);
  }

  /// <summary>
  /// Gets the shape of the bumps.
  /// </summary>
  public BumpShape Shape { get; }

  /// <summary>
  /// Gets the baseline of the function.
  /// </summary>
  public double Baseline { get; }

  /// <summary>
  /// Gets the number of bumps in the function.
  /// </summary>
  public int BumpCount => _bumps.Length;

  /// <summary>
  /// Gets the specified bump.
  /// </summary>
  /// <param name="index">Zero based index of bump.</param>
  public Bump this[int index] => _bumps[index];

  /// <inheritdoc />
  public override UI.Graphing.FunctionUi Ui => new BumpFunctionUi(this);

  readonly Bump[] _bumps;

  /// <inheritdoc />
  public override void DomainEstimate(
    out double x0,
    out double x1,
    out double y0,
    out double y1)
  {
    // The bounds start inverted so the first bump sets them; without any bumps the check below
    // restores [-1, 1].
    x0 = double.PositiveInfinity;
    x1 = double.NegativeInfinity;
    y0 = Baseline;
    y1 = Baseline;

    foreach (var bump in _bumps)
    {
      // With a negative radius these edges swap, although the min and max still cover the centre.
      x0 = Math.Min(x0, bump.Centre - bump.Radius);
      x1 = Math.Max(x1, bump.Centre + bump.Radius);

      // The y range is sampled only at the centres, so values between bumps, or where Gaussian
      // tails overlap, may fall outside it.
      y0 = Math.Min(y0, Y(bump.Centre));
      y1 = Math.Max(y1, Y(bump.Centre));
    }

    if (x0 > x1)
    {
      x0 = -1;
      x1 = 1;
    }
  }

  /// <summary>
  /// Evaluates the function across the x-domain.
  /// </summary>
  /// <param name="x">x-parameter</param>
  public override double Y(double x)
  {
    double y = Baseline;

    foreach (var bump in _bumps)
      y += bump.Evaluate(x, Shape);

    return y;
  }

  /// <summary>
  /// Evaluates the derivative of the function across the x-domain.
  /// </summary>
  /// <param name="x">x-parameter</param>
  public double DerivativeAt(double x)
  {
    // The baseline is constant, so it adds nothing to the derivative.
    double derivative = 0;

    foreach (var bump in _bumps)
      derivative += bump.EvaluateDerivative(x, Shape);

    return derivative;
  }

  /// <inheritdoc />
  protected override Function EmitDerivative() => new BumpDerivative(this);
}

/// <summary>
/// A function which represents the derivative of a bump function.
/// </summary>
[IoId("00000000-8ff2-47a6-83d2-0be35a1f41e8")]
sealed class BumpDerivative : FunctionF<BumpFunction>
{
  /// <summary>
  /// Creates a new instance of the function.
  /// </summary>
  /// <param name="f">Function to create derivative of.</param>
  public BumpDerivative(BumpFunction f)
    : base(new UI.Nomen("", ""), f)
  { }

  /// <summary>
  /// IO Constructor.
  /// </summary>
  public BumpDerivative(IReader reader)
    : base(reader)
  {
  }

  /// <inheritdoc />
  public override double Y(double x) => F.DerivativeAt(x);
}
