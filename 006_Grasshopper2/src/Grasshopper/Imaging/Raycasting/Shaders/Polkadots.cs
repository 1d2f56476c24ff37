using Eto.Drawing;
using Grasshopper.Types.Numeric;
using System;

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  public sealed class Polkadots : ColourShader
  {
    private readonly ColourShader _colour0;
    private readonly ColourShader _colour1;
    private readonly float _threshold;
    private readonly Transform2D _transform;

    public Polkadots(ColourShader colour0, ColourShader colour1, int size, float threshold = 0.7f, Angle angle = default)
    {
      // Rotation then scaling, so one grid unit spans size pixels.
      var transform = Transform2D.Chain(Transform2D.Rotate(angle), Transform2D.Scale(1.0 / size, 1.0 / size));
      _transform = transform;
      _colour0 = colour0;
      _colour1 = colour1;
      // Scaled by 0.85 so a threshold of 1 yields dots that stay inside their cell.
      _threshold = threshold.Clip(0, 1) * 0.85f;
    }

    public override Color ColourAt(Ray ray, IObjectStack stack)
    {
      _transform.Apply(ray.X, ray.Y, out var x, out var y);

      // Shift coordinates to the centre of the square grid pixels.
      y /= 0.866; // Converts y grid to square space.
      x -= 0.5;
      y -= 0.5;

      // Shift every other row by half a square.
      var yr = Math.Ceiling(y);
      // Each successive row shifts by half a cell, staggering the dots.
      x += 0.5 * yr;

      // Get local coordinates.
      var xr = x - (int)x;
      var yrr = y - (int)y;

      // Convert from square to hexagonal grid.
      x = 2 * xr - 1; // square range, [0, 1] -> [-1, +1]
      y = 2 * yrr - 1;
      y *= 0.866; // Rotate to hexagonal y range.

      // Render.
      Color colour;
      // Dots are circles of radius _threshold around each cell centre.
      if (Math.Sqrt(x * x + y * y) < _threshold) // Is it a circle?
        colour = _colour0.ColourAt(ray, stack);
      else
        colour = _colour1.ColourAt(ray, stack);

      return colour;
    }
  }
}
