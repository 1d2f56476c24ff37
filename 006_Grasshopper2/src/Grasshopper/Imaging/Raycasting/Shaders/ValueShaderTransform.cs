/*
 * Value shader that passes each ray's X and Y through a Transform2D, then samples the wrapped
 * value shader at the moved point with the same ray index.
 */
using Eto.Drawing;
using System;

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  public sealed class ValueShaderTransform : ValueShaderModifier
  {
    private readonly Transform2D _transform;

    public ValueShaderTransform(ValueShader basisShader, Transform2D transform) : base(basisShader)
    {
      _transform = transform;
    }

    public override float ValueAt(Ray ray, IObjectStack stack)
    {
      _transform.Apply(ray.X, ray.Y, out var x, out var y);
      return _basis.ValueAt(new Ray(x, y, ray.Index), stack);
    }
  }
}
