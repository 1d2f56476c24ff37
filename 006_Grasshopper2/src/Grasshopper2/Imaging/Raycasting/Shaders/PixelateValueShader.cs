/*
 * Samples the wrapped value shader at the centre of the block containing each pixel, so every
 * pixel in a block shares one value. Sizes below 1 are raised to 1.
 */
using System;
using Eto.Drawing;

namespace Grasshopper2.Imaging.Raycasting.Shaders
{
    public sealed class PixelateValueShader : ValueShaderModifier
    {
        private readonly int _sizeX;
        private readonly int _sizeY;

        public PixelateValueShader(ValueShader basisShader, int sizeX, int sizeY)
            : base(basisShader)
        {
            _sizeX = Math.Max(1, sizeX);
            _sizeY = Math.Max(1, sizeY);
        }

        public override float ValueAt(Ray ray, IObjectStack stack)
        {
            // With a size of 3, pixel 7 goes to 6, and the sample is taken at 7.5.
            int x = ray.PixelX / _sizeX * _sizeX;
            int y = ray.PixelY / _sizeY * _sizeY;
            ray = new Ray(x + 0.5 * _sizeX, y + 0.5 * _sizeY, ray.Index);

            return _basis.ValueAt(ray, stack);
        }
    }
}
