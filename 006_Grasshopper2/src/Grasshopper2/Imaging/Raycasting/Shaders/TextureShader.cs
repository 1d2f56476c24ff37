/*
 * Maps a bitmap onto the image and repeats it in both directions. Every pixel is copied into a
 * jagged array indexed [x][y] at construction, so sampling never touches the bitmap. ColourAt
 * applies -transform to the ray, wraps its pixel position into the texture, and resolves the
 * stored colour against the stack.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Imaging.Raycasting.Shaders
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


            // Creates a white-filled grid of the bitmap's size, which the copy loop then
            // overwrites.
            _texture = Colors.White.Create(_width, _height);
            // The lock is disposed by the using block once the copy is done.
            using (var txt = texture.Lock())
            {
                for (int i = 0; i < _width; i++)
                {
                    for (int j = 0; j < _height; j++)
                    {
                        _texture[i][j] = txt.GetPixel(i, j);
                    }
                }
            }

        }

        public override Color ColourAt(Ray ray, IObjectStack stack)
        {
            _transform.Apply(ray.X, ray.Y, out double x, out double y);
            var rt = new Ray(x, y, ray.Index);
            // Wrapping makes coordinates outside the bitmap tile it.
            int rtx = rt.PixelX.Wrap(0, _width);
            int rty = rt.PixelY.Wrap(0, _height);

            var col = _texture[rtx][rty];
            // ResolveColour receives the original ray, not the transformed one.
            return ResolveColour(col, ray, stack);
        }
    }
}
