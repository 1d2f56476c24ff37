/*
 * Samples the lower layers at the centre of the block containing each pixel, so every pixel in a
 * block shares one colour. Sizes below 1 are raised to 1.
 */
using System;
using Eto.Drawing;

namespace Grasshopper2.Imaging.Raycasting.Shaders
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
            // With a size of 4, pixel 10 goes to 8, and the sample is taken at 8 + 2 = 10.
            int x = ray.PixelX / _sizeX * _sizeX;
            int y = ray.PixelY / _sizeY * _sizeY;
            ray = new Ray(x + 0.5 * _sizeX, y + 0.5 * _sizeY, ray.Index);

            return stack.ContinueAndSample(ray);
        }
    }
}
