/*
 * Colour shader that moves each ray's X and Y through a Transform2D, then samples the wrapped
 * shader at the moved point, keeping the ray's index.
 */
using Eto.Drawing;
using System;

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  public sealed class ColourShaderTransform : ColourShaderModifier
  {
    private readonly Transform2D _transform;

    public ColourShaderTransform(ColourShader basisShader, Transform2D transform) : base (basisShader)
    {
      _transform = transform;
    }

    public override Color ColourAt(Ray ray, IObjectStack stack)
    {
      _transform.Apply(ray.X, ray.Y, out var x, out var y);
      return _basis.ColourAt(new Ray(x, y, ray.Index), stack);
    }
  }
}
