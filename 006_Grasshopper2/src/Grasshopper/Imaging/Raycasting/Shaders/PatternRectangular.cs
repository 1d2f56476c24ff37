/*
 * Colour shader drawing a rectangular grid. Each ray is mapped through the negated transform into
 * grid space. Rays near a whole-number grid line take the edge shader, and all others take the
 * fill shader. The constructor turns a pixel line thickness into a grid-space half-width per axis
 * by measuring how far the forward transform moves unit steps in X and in Y.
 */
using Eto.Drawing;
using Grasshopper.Types.Numeric;
using System;

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  public sealed class PatternRectangular : ColourShader
  {
    private readonly Transform2D _transform;
    private readonly ColourShader _fills;
    private readonly ColourShader _edges;
    private readonly float _thicknessX;
    private readonly float _thicknessY;

    public PatternRectangular(ColourShader fills, ColourShader edges, float thickness, float size, Angle angle) :
      this(fills, edges, thickness, Transform2D.Scale(size) * Transform2D.Rotate(angle))
    { }

    public PatternRectangular(ColourShader fills, ColourShader edges, float thickness, Transform2D transform)
    {
      _transform = -transform;
      _fills = fills ?? throw new ArgumentNullException(nameof(fills));
      _edges = edges ?? throw new ArgumentNullException(nameof(edges));

      // Calculate thickness. Pretty complex, but basically converts the pixel coordinates to shader-world coordinates, and determines thickness from that.
      transform.Apply(0, 0, out var ax, out var ay);
      transform.Apply(1, 0, out var bx, out var by);
      transform.Apply(0, 1, out var cx, out var cy);
      var unitToPixelX = Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
      var unitToPixelY = Math.Sqrt((cx - ax) * (cx - ax) + (cy - ay) * (cy - ay));
      // A zero-length unit step sets that half-width to float.MaxValue, so every ray counts as an
      // edge on that axis. Worked example: a unit step of 10 pixels and a thickness of 2 give 0.5
      // * 2 / 10 = 0.1 grid units on each side of the line.
      if (unitToPixelX.Equals(0))
      {
        _thicknessX = float.MaxValue;
      } 
      else
      {
        _thicknessX = 0.5f * (float)(thickness / unitToPixelX);
      }
      if (unitToPixelY.Equals(0))
      {
        _thicknessY = float.MaxValue;
        return;
      }
      _thicknessY = 0.5f * (float)(thickness / unitToPixelY);
    }

    public override Color ColourAt(Ray ray, IObjectStack stack)
    {
      // Apply inverse transform.
      _transform.Apply(ray.X, ray.Y, out var x, out var y);

      // Calculate thickness and determine if edge.
      var xr = Math.Round(x, MidpointRounding.AwayFromZero);
      // xd and yd are the distances to the nearest integer line on each axis. A ray is an edge if
      // it lies within the half-width on either axis.
      var yr = Math.Round(y, MidpointRounding.AwayFromZero);
      var xd = Math.Abs(xr - x);
      var yd = Math.Abs(yr - y);
      if (xd <= _thicknessX || yd <= _thicknessY)
        return _edges.ColourAt(ray, stack);
      return _fills.ColourAt(ray, stack);
    }
  }
}
