/*
 * Colour shader that snaps each ray to the centre of its block of sizeX by sizeY pixels, then
 * samples the rest of the object stack there.
 */
using Eto.Drawing;
using System;

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  public sealed class PixelateColour : ColourShader
  {
    private readonly int _sizeX;
    private readonly int _sizeY;

    public PixelateColour(int sizeX, int sizeY)
    {
      _sizeX = Math.Max(1, sizeX);
      _sizeY = Math.Max(1, sizeY);
    }

    public override Color ColourAt(Ray ray, IObjectStack stack)
    {
      var x = ray.PixelX / _sizeX * _sizeX;
      var y = ray.PixelY / _sizeY * _sizeY;
      ray = new Ray(x + 0.5 * _sizeX, y + 0.5 * _sizeY, ray.Index);
      return stack.ContinueAndSample(ray);
    }
  }
}
