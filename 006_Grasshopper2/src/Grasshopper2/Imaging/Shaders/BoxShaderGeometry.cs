using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper2.Imaging.Shaders
{
  /// <summary>
  /// Represents a three-dimensional box bump for <see cref="GeometryShader"/> instances.
  /// </summary>
  public class BoxShaderGeometry : IShaderGeometry
  {
    private readonly Box _box;

    /// <summary>
    /// Construct a new box bump.
    /// </summary>
    public BoxShaderGeometry(Box box)
    {
      _box = box;
    }

    /// <summary>
    /// Evaluates the elevation of this box bump.
    /// </summary>
    bool IShaderGeometry.ElevationAt(double x, double y, out double z)
    {
      // This is a vertical probe from z 100 down to z 0, so box parts outside that height range
      // are never hit. T0 is the parameter nearest the top, giving the highest surface hit.
      var line = new Line(x, y, 100, x, y, 0);
      if (!Intersection.LineBox(line, _box, 0.1, out var interval))
      {
        z = double.NaN;
        return false;
      }

      Point3d intersection = line.PointAt(interval.T0);
      z = intersection.Z;
      return true;
    }
  }
}
