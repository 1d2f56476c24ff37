using System;

namespace Grasshopper2.Imaging.Shaders
{
  /// <summary>
  /// Represents a conical bump for <see cref="GeometryShader"/> instances.
  /// This bump has falloff.
  /// </summary>
  public class ConeShaderGeometry : IShaderGeometry
  {
    /// <summary>
    /// Construct a new cone bump with its center location set to (<paramref name="x"/>, <paramref name="y"/>, 0.0).
    /// </summary>
    public ConeShaderGeometry(double x, double y, double radius, double height)
      : this(x, y, 0.0d, radius, height)
    {
    }

    /// <summary>
    /// Construct a new cone bump with its center location set to (<paramref name="x"/>, <paramref name="y"/>, <paramref name="z"/>).
    /// </summary>
    public ConeShaderGeometry(double x, double y, double z, double radius, double height)
    {
      X = x;
      Y = y;
      Z = z;
      Radius = radius;
      // The plain radius is kept alongside its square because the falloff needs the plain distance
      // ratio.
      Radius2 = radius * radius;
      Height = height;
    }

    /// <summary>
    /// Gets the X component of the center location of this cone.
    /// </summary>
    private double X { get; }

    /// <summary>
    /// Gets the Y component of the center location of this cone.
    /// </summary>
    private double Y { get; }

    /// <summary>
    /// Gets the Z component of the center location of this cone.
    /// </summary>
    private double Z { get; }

    /// <summary>
    /// Gets the radius of the circle at the bottom of the cone.
    /// </summary>
    private double Radius { get; }

    /// <summary>
    /// Gets the square of the radius of circle at the bottom of the cone.
    /// </summary>
    private double Radius2 { get; }

    /// <summary>
    /// Gets the zenith amount of this cone.
    /// </summary>
    private double Height { get; }

    /// <summary>
    /// Evaluates the elevation of this cone bump.
    /// </summary>
    bool IShaderGeometry.ElevationAt(double x, double y, out double z)
    {
      z = Z;
      double dx = x - X;
      double dy = y - Y;
      double r = (dx * dx) + (dy * dy);
      if (r > Radius2) return false;
      // A zero radius admits only r == 0, which returns here before Radius is used as a divisor.
      if (r.Equals(Radius2)) return true;
      // s runs from 0 at the centre to 1 at the rim, so the height falls linearly. Radius 4 at
      // distance 1 gives s 0.25 and z = Z + 0.75·Height.
      double s = Math.Sqrt(r) / Radius;
      z += (1.0d - s) * Height;
      return true;
    }
  }
}
