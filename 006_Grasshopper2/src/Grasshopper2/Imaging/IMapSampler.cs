namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Defines an object that behaves like a floating point map.
  /// </summary>
  public interface IMapSampler
  {
    /// <summary>
    /// Gets the value that at a particular pixel.
    /// </summary>
    /// <param name="x">Pixel x-coordinate.</param>
    /// <param name="y">Pixel y-coordinate.</param>
    /// <returns>A number map value.</returns>
    Double ValueAt(Int32 x, Int32 y);

    /// <summary>
    /// Approximates a number map value at a non-integer point using nearest neighbour sampling.
    /// </summary>
    /// <param name="x">The x-coordinate to sample.</param>
    /// <param name="y">The y-coordinate to sample.</param>
    /// <returns>Number map value.</returns>
    Double InterpolateNearest(Double x, Double y);

    /// <summary>
    /// Approximates a number map value at a non-integer point using bilinear sampling.
    /// </summary>
    /// <param name="x">The x-coordinate to sample.</param>
    /// <param name="y">The y-coordinate to sample.</param>
    /// <returns>Number map value.</returns>
    Double InterpolateLinear(Double x, Double y);

    /// <summary>
    /// Approximates a number map value at a non-integer point using bicubic sampling.
    /// </summary>
    /// <param name="x">The x-coordinate to sample.</param>
    /// <param name="y">The y-coordinate to sample.</param>
    /// <returns>Number map value.</returns>
    Double InterpolateCubic(Double x, Double y);

    /// <summary>
    /// Approximates a number map value at a non-integer point using hermite sampling.
    /// </summary>
    /// <param name="x">The x-coordinate to sample.</param>
    /// <param name="y">The y-coordinate to sample.</param>
    /// <returns>Number map value.</returns>
    Double InterpolateHermite(Double x, Double y);

    /// <summary>
    /// Integrates the map values over an integer rectangle of sample space.
    /// </summary>
    /// <param name="rectangle">The bounding rectangle.</param>
    /// <returns>The sum of values contained within the rectangle.</returns>
    Double IntegrateRectangle(global::Eto.Drawing.Rectangle rectangle);

    /// <summary>
    /// Integrates the map values over an floating point rectangle of sample space.
    /// Partial amounts are integrated from the floating point boundary.
    /// </summary>
    /// <param name="rectangle">The bounding rectangle.</param>
    /// <returns>The approximated sum of values contained within the rectangle.</returns>
    Double IntegrateRectangle(global::Eto.Drawing.RectangleF rectangle);

    /// <summary>
    /// Integrates the map values over a circle of sample space.
    /// Partial amounts are integrated from the circular perimeter.
    /// </summary>
    /// <param name="circle">The circle to integrate map values in.</param>
    /// <returns>The approximated sum of values contained within the circle.</returns>
    Double IntegrateCircle(Eto.Drawing.CircleF circle);

    /// <summary>
    /// Integrates the map values over an ellipse of sample space.
    /// Partial amounts are integrated from the elliptical perimeter.
    /// </summary>
    /// <param name="ellipse">The ellipse to integrate map values in.</param>
    /// <returns>The approximated sum of values contained within the ellipse.</returns>
    Double IntegrateEllipse(Eto.Drawing.EllipseF ellipse);

    /// <summary>
    /// Adjusts an X-coordinate according to the specified <see cref="SamplerTiling"/>.
    /// </summary>
    /// <param name="x">The value to adjust.</param>
    /// <returns>An adjusted coordinate.</returns>
    Int32 ProjectX(Int32 x);

    /// <summary>
    /// Adjusts a Y-coordinate according to the specified <see cref="SamplerTiling"/>.
    /// </summary>
    /// <param name="y">The value to adjust.</param>
    /// <returns>An adjusted coordinate.</returns>
    Int32 ProjectY(Int32 y);

    /// <summary>
    /// Adjusts an X-coordinate according to the specified <see cref="SamplerTiling"/>.
    /// </summary>
    /// <param name="x">The value to adjust.</param>
    /// <returns>An adjusted coordinate.</returns>
    Int64 ProjectX(Int64 x);

    /// <summary>
    /// Adjusts a Y-coordinate according to the specified <see cref="SamplerTiling"/>.
    /// </summary>
    /// <param name="y">The value to adjust.</param>
    /// <returns>An adjusted coordinate.</returns>
    Int64 ProjectY(Int64 y);
  }
}
