using System;
using Rhino.Geometry;

namespace Grasshopper2.Imaging.Shaders
{
  /// <summary>
  /// Represents a spherical bump for <see cref="GeometryShader"/> instances.
  /// This bump has falloff.
  /// </summary>
  public class SphereShaderGeometry : IShaderGeometry
  {
    /// <summary>
    /// Construct a new sphere bump based on a Rhino sphere.
    /// The sphere bump will lose all <see cref="Sphere.Plane"/> info.
    /// </summary>
    public SphereShaderGeometry(Sphere sphere)
      : this((float) sphere.Center.X, (float) sphere.Center.Y, (float) sphere.Center.Z, (float) sphere.Radius)
    {
    }

    /// <summary>
    /// Construct a new sphere bump with its center location set to (<paramref name="x"/>, <paramref name="y"/>, 0.0).
    /// </summary>
    public SphereShaderGeometry(double x, double y, double radius)
      : this(x, y, 0.0d, radius)
    {
    }

    /// <summary>
    /// Construct a new sphere bump with its center location set to (<paramref name="x"/>, <paramref name="y"/>, <paramref name="z"/>).
    /// </summary>
    public SphereShaderGeometry(double x, double y, double z, double radius)
    {
      X = x;
      Y = y;
      Z = z;
      // Only the squared radius is kept, so a negative radius behaves like its absolute value.
      Radius2 = radius * radius;
    }

    /// <summary>
    /// Gets the X component of the center location of this sphere.
    /// </summary>
    private double X { get; }

    /// <summary>
    /// Gets the Y component of the center location of this sphere.
    /// </summary>
    private double Y { get; }

    /// <summary>
    /// Gets the Z component of the center location of this sphere.
    /// </summary>
    private double Z { get; }

    /// <summary>
    /// Gets the square of the radius of this spherical bump.
    /// </summary>
    private double Radius2 { get; }

    /// <summary>
    /// Evaluates the elevation of this spherical bump.
    /// </summary>
    bool IShaderGeometry.ElevationAt(double x, double y, out double z)
    {
      z = Z;
      double dx = x - X;
      double dy = y - Y;
      double r = (dx * dx) + (dy * dy);
      if (r > Radius2) return false;
      // On the rim the added height is zero, so z stays at the centre height.
      if (r.Equals(Radius2)) return true;
      // Only the upper hemisphere is used. For radius 5 and a horizontal distance of 3 the height
      // is Z + 4. The float cast rounds the offset to single precision.
      z += (float) Math.Sqrt(Radius2 - r);
      return true;
    }
  }
}
