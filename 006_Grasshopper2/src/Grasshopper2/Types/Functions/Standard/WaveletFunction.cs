/*
 * Evaluates a sine or cosine wave under a Gaussian envelope centered on an origin point. The shape
 * comes from three points. The distance from the origin to the frequency vertex sets one wave
 * period, and the distance to the radius vertex sets both the envelope width and its peak height.
 * Derived values are fixed in the constructor, and the vertices themselves are stored so the UI
 * can place its grips.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using MathNet.Numerics.Distributions;
using Rhino.Geometry;
using System;
using IReader = GrasshopperIO.IReader;
using IWriter = GrasshopperIO.IWriter;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-86FE-42E5-B081-3FC12E680F09")]
public sealed class WaveletFunction : FunctionWithCaching
{
  internal static readonly Nomen _nomen = new(
            "Wavelet",
            "A wavelet consisting of a sinusoid within a gaussian window.",
            "Functions", "Periodic", 1, Rank.Obscure);

  private readonly MathNet.Numerics.Distributions.Normal _window;
  private readonly double _multiplier;

  public WaveletFunction()
    : this(new Point2d(0, 0), 1, 3)
  {
  }

  /// <summary>
  /// Places the frequency vertex 1/frequency to the right of the origin and the radius vertex
  /// radius above it. The default therefore gives a period of 1 and a radius of 3.
  /// </summary>
  public WaveletFunction(Point2d origin, double frequency, double radius)
    : this(origin, new Point2d(origin.X + 1 / frequency, origin.Y),
        new Point2d(origin.X, origin.Y + radius))
  {
  }

  public WaveletFunction(Point2d origin, Point2d frequency, Point2d radius, bool useCosine = false)
    : base(_nomen)
  {
    Origin = origin;
    UseCosine = useCosine;
    RadiusVertex = radius;
    FrequencyVertex = frequency;

    Radius = Math.Sqrt(Math.Pow(origin.X - radius.X, 2) + Math.Pow(origin.Y - radius.Y, 2));
    // The distance is the period, so Frequency is angular: a distance of 0.5 gives 4π.
    Frequency = Math.PI * 2 / Math.Sqrt(Math.Pow(origin.X - frequency.X, 2) + Math.Pow(origin.Y - frequency.Y, 2));

    // The standard deviation is half the radius, and dividing by the density at 0 makes the
    // envelope peak equal to Radius.
    _window = new MathNet.Numerics.Distributions.Normal(0, 0.5 * Radius);
    _multiplier = Radius / _window.Density(0);
  }

  public WaveletFunction(IReader reader)
    : this(reader.Point2d("Origin"), reader.Point2d("Frequency"), reader.Point2d("Radius"), reader.Boolean("UseCosine"))
  {
  }

  public override void Store(IWriter writer)
  {
    writer.Point2d("Origin", Origin);
    writer.Boolean("UseCosine", UseCosine);
    writer.Point2d("Radius", RadiusVertex);
    writer.Point2d("Frequency", FrequencyVertex);
  }

  public Point2d Origin { get; }
  internal Point2d RadiusVertex { get; }
  internal Point2d FrequencyVertex { get; }
  public bool UseCosine { get; }
  public double Radius { get; }
  public double Frequency { get; }

  public override FunctionUi Ui => new WaveletFunctionUi(this);

  public override double Y(double x)
  {
    x -= Origin.X;
    var y = UseCosine ? Math.Cos(Frequency * x) : Math.Sin(Frequency * x);
    // Example: Radius 3 gives σ = 1.5, so at a shifted x of 3 the envelope is 3·e^(−2) ≈ 0.41.
    var z = _multiplier * _window.Density(x);
    return Origin.Y + z * y;
  }
}
