using Grasshopper.Imaging;
using System;
using Eto.Drawing;
using System.Threading;
using Grasshopper.Extensions;
using Number = System.Decimal;

namespace Grasshopper.UI.ColourPicker.Models
{
    /// <summary>
    /// Provides an implementation of <see cref="LazyTextureCache{K}"/> which both renders and 
    /// caches RGB colour textures at specified resolutions.
    /// </summary>
    public sealed class RgbCubeCache : LazyTextureCache<Number>
    {
        /// <summary>
        /// CTor.
        /// </summary>
        /// <param name="lowQuality">Width/height for low quality textures.</param>
        /// <param name="highQuality">Width/height for high quality textures.</param>
        /// <param name="padding">Width/height of texture padding.</param>
        public RgbCubeCache(int lowQuality, int highQuality, int padding) :
            base(new Size(lowQuality, lowQuality), new Size(highQuality, highQuality), padding)
        {

        }

        // .......................................................................

        private static readonly Number ByteToDecimal = 1 / 255M;

        ///<inheritdoc/>
        protected override Number ProcessKey(Number key)
        {
            // Rounds to the nearest of 256 byte levels so similar blue values share a texture,
            // e.g. 0.5 gives 128/255.
            key = Math.Round(key * 255, MidpointRounding.AwayFromZero) * ByteToDecimal; // Only support 8-bit precision
            key = key.Clip(0, 1);

            return key;
        }

        ///<inheritdoc/>
        protected override Bitmap CreateTexture(Size size, int padding, Number key, CancellationToken token)
        {
            // The colour area sits inside a padding ring on every side.
            var bitmap = new Bitmap(size.Width + 2 * padding, size.Height + 2 * padding, PixelFormat.Format32bppRgba);

            float b = (float)key;
            // With size - 1 steps the first and last pixels reach exactly 0 and 1.
            float dr = 1f / (size.Width - 1);
            float dg = 1f / (size.Height - 1);

            using (var pixels = bitmap.Lock())
            {
                for (int x = 0; x < size.Width; ++x)
                {
                    float r = x * dr;
                    r = r.Clip(0, 1);

                    for (int y = 0; y < size.Height; ++y)
                    {
                        // Flipped so green is 1 at the top row and 0 at the bottom.
                        float g = (size.Height - 1 - y) * dg;
                        g = g.Clip(0, 1);
                        var colour = new Color(r, g, b, 1.0f);
                        pixels.SetPixel(x + padding, y + padding, colour);
                    }
                }

                // Copies edge pixels into the padding ring.
                if (padding > 0)
                    pixels.FrameEdges(padding);
            }

            return bitmap;
        }
    }
}
