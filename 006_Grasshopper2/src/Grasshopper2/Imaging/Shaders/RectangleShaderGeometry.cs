using System;

namespace Grasshopper2.Imaging.Shaders
{
  /// <summary>
  /// Represents a rectangular bump for <see cref="GeometryShader"/> instances.
  /// </summary>
  public class RectangleShaderGeometry : IShaderGeometry
  {
    /// <summary>
    /// Construct a new rectangle bump.
    /// </summary>
    public RectangleShaderGeometry(double xMin, double xMax, double yMin, double yMax, double z)
    {
      // Bounds are sorted, so the corners may be given in either order.
      X0 = Math.Min(xMin, xMax);
      X1 = Math.Max(xMin, xMax);
      Y0 = Math.Min(yMin, yMax);
      Y1 = Math.Max(yMin, yMax);
      Z = z;
    }

    private double X0 { get; }

    private double X1 { get; }

    private double Y0 { get; }

    private double Y1 { get; }

    private double Z { get; }

    /// <summary>
    /// Evaluates the elevation of this rectangle bump.
    /// </summary>
    bool IShaderGeometry.ElevationAt(double x, double y, out double z)
    {
      z = Z;
      // Edges count as inside. z is set to Z even when the point misses.
      return !(x < X0 || x > X1 || y < Y0 || y > Y1);
    }
  }
}
