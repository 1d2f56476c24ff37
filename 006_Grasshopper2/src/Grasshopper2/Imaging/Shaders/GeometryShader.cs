namespace Grasshopper2.Imaging.Shaders
{
  /// <summary>
  /// Represents a geometry shader. A geometry shader takes an arbitrary set of Rhino geometry (like spheres,
  /// squares, discs, etc.) and constructs a height map from this.
  /// </summary>
  internal class GeometryShader
  {
    /// <summary>
    /// Any solid geometry that may appear on this map.
    /// </summary>
    private readonly IShaderGeometry[] _shapes;

    /// <summary>
    /// The background elevation. Non-geometry pixels are this value.
    /// </summary>
    private readonly double _background;

    /// <summary>
    /// Construct a new geometry shader.
    /// </summary>
    /// <param name="background">Elevation of non-geometry pixels.</param>
    /// <param name="shapes">Optional array of geometry bumps.</param>
    public GeometryShader(double background, params IShaderGeometry[] shapes)
    {
      _background = background;
      _shapes = shapes;
    }

    /// <summary>
    /// Evaluates the height map at a specified pixel.
    /// </summary>
    public double Evaluate(int x, int y, double u, double v)
    {
      // Each shape reports its elevation at the pixel and the highest
      // elevation wins. If no shape reports an elevation, the background
      // elevation is used.

      double height = double.MinValue;
      bool found = false;
      // An empty shapes array leaves found false, so the background is returned.
      for (int i = 0; i < _shapes.Length; i++)
      {
        // Shapes are sampled at the integer pixel coordinates x and y.
        if (!_shapes[i].ElevationAt(x, y, out var z)) continue;
        // The test is written as !(z > height) so that a NaN elevation, as a box miss reports,
        // never wins.
        if (!(z > height)) continue;

        height = z;
        found = true;
      }

      return found ? height : _background;
    }
  }
}
