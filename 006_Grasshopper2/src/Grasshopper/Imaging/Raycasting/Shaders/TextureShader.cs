/*
 * Colour shader that tiles a bitmap. The bitmap's pixels are copied once into an array indexed by
 * column, then row. Each ray is moved by the negated transform, converted to pixel indices and
 * wrapped into the bitmap's width and height.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using System;
using System.Linq;

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  public sealed class TextureShader : ColourShader
  {
    private readonly Color[][] _texture;
    private readonly int _width;
    private readonly int _height;
    private readonly Transform2D _transform;

    public TextureShader(Bitmap texture, Transform2D transform)
    {
      _transform = -transform;
      _width = texture.Width;
      _height = texture.Height;
      _texture = ArrayEx.Create(Colors.White, _width, _height);

      // The bitmap is locked only for this copy; ColourAt reads from the copied array, never from
      // the bitmap.
      using (var data = texture.Lock())
      {
        for (var i = 0; i < _width; i++)
        {
          for (var j = 0; j < _height; j++)
            _texture[i][j] = data.GetPixel(i, j);
        }
      }
    }

    public override Color ColourAt(Ray ray, IObjectStack stack)
    {
      _transform.Apply(ray.X, ray.Y, out var x, out var y);
      var ray2 = new Ray(x, y, ray.Index);
      var i = Maths.Wrap(ray2.PixelX, 0, _width);
      var j = Maths.Wrap(ray2.PixelY, 0, _height);
      var colour = _texture[i][j];
      return ResolveColour(colour, ray, stack);
    }
  }
}
