/*
 * Value shader doing the same block snapping around a wrapped value shader. Integer division
 * floors to the block start, so PixelX 13 with size 5 becomes 10 and is sampled at 12.5. Sizes
 * below 1 are raised to 1.
 */
using Eto.Drawing;
using System;

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  public sealed class PixelateValueShader : ValueShaderModifier
  {
    private readonly int _sizeX;
    private readonly int _sizeY;

    public PixelateValueShader(ValueShader basisShader, int sizeX, int sizeY) :
      base(basisShader)
    {
      _sizeX = Math.Max(1, sizeX);
      _sizeY = Math.Max(1, sizeY);
    }

    public override float ValueAt(Ray ray, IObjectStack stack)
    {
      var x = ray.PixelX / _sizeX * _sizeX;
      var y = ray.PixelY / _sizeY * _sizeY;
      ray = new Ray(x + 0.5 * _sizeX, y + 0.5 * _sizeY, ray.Index);
      return _basis.ValueAt(ray, stack);
    }
  }
}
