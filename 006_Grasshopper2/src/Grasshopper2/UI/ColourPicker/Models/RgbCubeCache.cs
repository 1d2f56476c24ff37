/*
 * Renders and caches square red-green faces of the RGB cube, one texture per blue level.
 * ProcessKey snaps the requested blue value to a byte step before CreateTexture paints the face
 * inside a padding border. Red rises from left to right and green rises from bottom to top.
 */
using System;
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;

namespace Grasshopper2.UI.ColourPicker.Models
{
    public sealed class RgbCubeCache : LazyTextureCache<decimal>
    {
        private static readonly decimal ByteToDecimal = 1m / 255;

        public RgbCubeCache(int lowQuality, int highQuality, int padding)
          : base(new Size(lowQuality, lowQuality), new Size(highQuality, highQuality), padding) { }

        protected override decimal ProcessKey(decimal key)
        {
            // Snaps the key to the nearest of 256 byte levels, e.g. 0.5 gives 127.5, rounds away
            // from zero to 128, and becomes 128/255, about 0.502.
            key = Math.Round(key * 255, MidpointRounding.AwayFromZero) * ByteToDecimal;

            key = key.Clip(0, 1);

            return key;
        }

        protected override Bitmap CreateTexture(Size size, int padding, decimal key, CancellationToken token)
        {
            var image = new Bitmap(size.Width + 2 * padding, size.Height + 2 * padding, PixelFormat.Format32bppRgba);

            float b = (float)key;
            float iX = 1f / (size.Width - 1);
            float iY = 1f / (size.Height - 1);

            using (var data = image.Lock())
            {
                for (int i = 0; i < size.Width; i++)
                {
                    float r = i * iX;
                    r = r.Clip(0, 1);

                    for (int j = 0; j < size.Height; j++)
                    {
                        // Row 0 is the top and gets green 1; the last row gets green 0.
                        float g = (size.Height - 1 - j) * iY;
                        g = g.Clip(0, 1);

                        var color = new Color(r, g, b, 1);
                        data.SetPixel(i + padding, j + padding, color);
                    }
                }

                if (padding > 0)
                    data.FrameEdges(padding);
            }

            return image;
        }
    }
}
