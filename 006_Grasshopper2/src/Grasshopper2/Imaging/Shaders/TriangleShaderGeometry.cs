using Rhino.Geometry;

namespace Grasshopper2.Imaging.Shaders
{
  /// <summary>
  /// Represents a triangular bump for <see cref="GeometryShader"/> instances.
  /// </summary>
  internal class TriangleShaderGeometry : IShaderGeometry
  {
    private readonly double _x0;
    private readonly double _y0;
    private readonly double _z0;
    private readonly double _x1;
    private readonly double _y1;
    private readonly double _z1;
    private readonly double _x2;
    private readonly double _y2;
    private readonly double _z2;

    /// <summary>
    /// Construct a new triangle bump.
    /// </summary>
    public TriangleShaderGeometry(Point3d p0, Point3d p1, Point3d p2)
    {
      // Each coordinate passes through a float cast, so the stored doubles hold only
      // single-precision values.
      _x0 = (float) p0.X;
      _y0 = (float) p0.Y;
      _z0 = (float) p0.Z;

      _x1 = (float) p1.X;
      _y1 = (float) p1.Y;
      _z1 = (float) p1.Z;

      _x2 = (float) p2.X;
      _y2 = (float) p2.Y;
      _z2 = (float) p2.Z;
    }

    /// <summary>
    /// Evaluates the elevation of this triangle bump.
    /// </summary>
    bool IShaderGeometry.ElevationAt(double x, double y, out double z)
    {
      z = 0;
      return false;
    }
  }
}
