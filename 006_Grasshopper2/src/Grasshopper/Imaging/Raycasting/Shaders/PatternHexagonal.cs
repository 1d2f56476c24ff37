using Eto.Drawing;
using Grasshopper.Types.Numeric;
using System;

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  public sealed class PatternHexagonal : ColourShader
  {
    private readonly Transform2D _transform;
    private readonly ColourShader _fills;
    private readonly ColourShader _edges;
    private readonly float _thickness;

    public PatternHexagonal(ColourShader fills, ColourShader edges, float thickness, float size, Angle angle) :
      this(fills, edges, thickness, Transform2D.Scale(size) * Transform2D.Rotate(angle))
    { }

    public PatternHexagonal(ColourShader fills, ColourShader edges, float thickness, Transform2D transform)
    {
      // Stored inverted so ray coordinates can be taken back into pattern space.
      _transform = -transform;
      _fills = fills ?? throw new ArgumentNullException(nameof(fills));
      _edges = edges ?? throw new ArgumentNullException(nameof(edges));

      // Calculate thickness. Pretty complex, but basically converts the pixel coordinates to shader-world coordinates, and determines thickness from that.
      transform.Apply(0, 0, out var ax, out var ay);
      // Length of the transformed unit y vector gives pattern units per pixel; thickness in pixels
      // is divided by it.
      transform.Apply(0, 1, out var bx, out var by);
      var unitToPixel = Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
      if (unitToPixel.Equals(0))
      {
        // A degenerate transform makes every pixel an edge.
        _thickness = float.MaxValue;
        return;
      }
      // Halved because the distance is measured on either side of the edge.
      _thickness = 0.5f * (float)(thickness / unitToPixel);
    }

    public override Color ColourAt(Ray ray, IObjectStack stack)
    {
      // Apply inverse transform.
      _transform.Apply(ray.X, ray.Y, out var x, out var y);

      // Calculate x and y using a point-in-hexagon test.
      x *= 1.1547; // 2 / Math.Sqrt(3), converts x to a y range if it's thought of as a skewed square.
      // Odd columns shift by half a cell; e.g. x in [1, 2) adds 0.5 to y.
      y += (Math.Floor(x) % 2) * 0.5; // Offset y by half pixel every other square.
      x = Math.Abs(x - Math.Floor(x) - 0.5);
      y = Math.Abs(y - Math.Floor(y) - 0.5);

      // Both fold distances are measured from the cell centre; values near 1 lie on the hexagon
      // boundary.
      if (Math.Abs(Math.Max(x * 1.5 + y, y * 2) - 1) <= _thickness)
        return _edges.ColourAt(ray, stack);

      return _fills.ColourAt(ray, stack);
    }
  }
}
