namespace Grasshopper2.Imaging.Shaders
{
  /// <summary>
  /// Represents a disk bump for <see cref="GeometryShader"/> instances.
  /// This bump has flat falloff.
  /// </summary>
  public class DiscShaderGeometry : IShaderGeometry
  {
    /// <summary>
    /// Construct a new disc bump.
    /// </summary>
    public DiscShaderGeometry(double x, double y, double z, double radius)
    {
      X = x;
      Y = y;
      Z = z;
      Radius2 = radius * radius;
    }

    /// <summary>
    /// Gets the X component of the center location of this disc.
    /// </summary>
    private double X { get; }

    /// <summary>
    /// Gets the Y component of the center location of this disc.
    /// </summary>
    private double Y { get; }

    /// <summary>
    /// Gets the Z component of the center location of this disc.
    /// </summary>
    private double Z { get; }

    /// <summary>
    /// Gets the square of the radius of this disc bump.
    /// </summary>
    private double Radius2 { get; }

    /// <summary>
    /// Evaluates the elevation of this disc bump.
    /// </summary>
    bool IShaderGeometry.ElevationAt(double x, double y, out double z)
    {
      z = Z;
      double dx = x - X;
      double dy = y - Y;
      double r = (dx * dx) + (dy * dy);
      // Every point within the circle, rim included, gets the same height Z. z is assigned even on
      // a miss, so only the return value tells inside from outside.
      return r <= Radius2;
    }
  }
}
