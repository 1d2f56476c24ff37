using System;

using GrasshopperIO;

using MathNet.Numerics.Distributions;

using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

/// <summary>
/// Represents a single bump to be added to a bump function.
/// </summary>
public readonly struct Bump : IStorable
{
  static readonly Normal _normal = new Normal();
  /// <summary>
  /// This scales the standard normal density so its peak at 0 equals 1, which makes the Gaussian
  /// bump's height equal to Amplitude.
  /// </summary>
  static readonly double _normalFactor = 1.0 / _normal.Density(0);

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="centre">Centre of the bump.</param>
  /// <param name="radius">Half-width of the bump.</param>
  /// <param name="amplitude">Amplitude of the bump.</param>
  public Bump(double centre, double radius, double amplitude)
  {
    Centre = centre;
    Radius = radius;
    Amplitude = amplitude;

    // The support is symmetric, and a negative radius (edge dragged left) still gives X0 ≤ X1.
    X0 = centre - Math.Abs(radius);
    X1 = centre + Math.Abs(radius);
  }

  /// <inheritdoc/>
  public void Store(IWriter writer)
  {
    writer.Number64("Radius", Radius);
    writer.Number64("Centre", Centre);
    writer.Number64("Amplitude", Amplitude);
  }

  /// <summary>
  /// Deserialisation constructor.
  /// </summary>
  public Bump (IReader reader)
    : this(
        centre    : reader.Number64 ("Centre"),
        radius    : reader.Number64 ("Radius"),
        amplitude : reader.Number64 ("Amplitude")
      )
  {
  }

  /// <summary>
  /// Gets the amplitude of the bump.
  /// </summary>
  public double Amplitude { get; }

  /// <summary>
  /// Gets the centre of the bump.
  /// </summary>
  public double Centre { get; }

  /// <summary>
  /// Gets the radius of the bump.
  /// </summary>
  public double Radius { get; }

  double X0 { get; }

  double X1 { get; }

  /// <summary>
  /// Creates a new bump from this bump but with a different centre.
  /// </summary>
  /// <param name="centre">New centre.</param>
  public Bump WithCentre(double centre) => new(centre, Radius, Amplitude);

  /// <summary>
  /// Creates a new bump from this bump but with a different radius.
  /// </summary>
  /// <param name="radius">New radius.</param>
  public Bump WithRadius(double radius) => new(Centre, radius, Amplitude);

  /// <summary>
  /// Creates a new bump from this bump but with a different amplitude.
  /// </summary>
  /// <param name="amplitude">New amplitude.</param>
  public Bump WithAmplitude(double amplitude) => new(Centre, Radius, amplitude);

  /// <summary>
  /// Creates a new bump from this bump but with a different centre
  /// and amplitude.
  /// </summary>
  /// <param name="point">new position of the peak of the bump.</param>
  public Bump WithTip (Point2d point) => new(point.X, Radius, point.Y);

  /// <summary>
  /// Evaluates the bump across the x-domain.
  /// </summary>
  /// <param name="x">x-parameter</param>
  /// <param name="shape">Shape of the bump.</param>
  public double Evaluate(double x, BumpFunction.BumpShape shape)
  {
    // A zero amplitude contributes nothing for every shape, which also avoids the divisions below.
    if (Amplitude.Equals(0))
      return 0;

    switch (shape)
    {
      case BumpFunction.BumpShape.Block:
        if (x < X0 || x > X1)
          return 0;
        return Amplitude;

      case BumpFunction.BumpShape.Triangle:
        if (x < X0 || x > X1)
          return 0;

        // The ramps divide by Centre-X0 and X1-Centre, so a zero radius makes them divide by zero.
        // At x = Centre the else branch applies, giving the full Amplitude.
        if(x < Centre)
          return Amplitude * (x - X0) / (Centre - X0);
        else
          return Amplitude * (X1 - x) / (X1 - Centre);

      case BumpFunction.BumpShape.Cosine:
        if (x < X0 || x > X1)
          return 0;

        // The support maps to [0, 2π], so the raised cosine 0.5(1 - cos) is 0 at both edges and
        // equals Amplitude at the centre.
        x = 2 * Math.PI * (x - X0) / (X1 - X0);
        return Amplitude * -0.5 * (Math.Cos(x) - 1);

      case BumpFunction.BumpShape.Gaussian:
        // The Gaussian is never cut off at the radius; a standard deviation of 0.45·Radius puts
        // the edges about 2.2σ out.
        double y = x - Centre;
        y /= 0.45 * Radius;
        return Amplitude * _normalFactor * _normal.Density(y);
    }

    throw new Exception($"Unknown bump shape: {shape}");
  }

  /// <summary>
  /// Evaluates the derivative of the bump across the x-domain.
  /// </summary>
  /// <param name="x">x-parameter</param>
  /// <param name="shape">Shape of the bump.</param>
  public double EvaluateDerivative(double x, BumpFunction.BumpShape shape)
  {
    if (Amplitude.Equals(0))
      return 0;

    switch (shape)
    {
      case BumpFunction.BumpShape.Block:
        // Technically, at x = x0 and x = x1 the derivative should be undefined.
        return 0;

      case BumpFunction.BumpShape.Triangle:
        if (x < X0 || x > X1)
          return 0;

        if (x < Centre)
          return Amplitude / (Centre - X0);
        else
          return Amplitude / (Centre - X1);

      case BumpFunction.BumpShape.Cosine:
        if (x < X0 || x > X1)
          return 0;

        // This factor is the chain rule from x to the angle, 2π over the support width.
        double scale = 2 * Math.PI / (X1 - X0);
        x = 2 * Math.PI * (x - X0) / (X1 - X0);
        return Amplitude * 0.5 * Math.Sin(x) * scale;

      case BumpFunction.BumpShape.Gaussian:
        double u = (x - Centre) / (0.45 * Radius);
        // This is the standard normal density times u, which is the negative of the density's
        // derivative; the sign is restored on the return line.
        double y = u * Math.Exp(-(u * u) / 2) / Math.Sqrt(2 * Math.PI);
        return -Amplitude * _normalFactor * y / (0.45 * Radius);
    }

    throw new Exception($"Unknown bump shape: {shape}");
  }
}
