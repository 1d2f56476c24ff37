/*
 * Draws and caches one square texture per hue, with the hue key snapped to whole degrees. Each
 * texture spans saturation from left to right and value from bottom to top at that hue, with a
 * border of padding on every side.
 */
using System;
using System.Threading;

using Eto.Drawing;

using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.UI.ColourPicker.Models
{
    using numeric = System.Single;

    public sealed class HsvCubeCache : LazyTextureCache<decimal>
    {
        // 1.0 / 360
        private const decimal DegreeToDecimal = 1m / 360m;

        public HsvCubeCache(int lowQuality, int highQuality, int padding) : base(new Size(lowQuality, lowQuality), new Size(highQuality, highQuality), padding)
        {
        }

        protected override decimal ProcessKey(decimal key)
        {
            // Snapping limits the cache to 360 keys: 0.1234 gives 44.424°, which rounds to 44° and
            // is stored as 44/360.
            key = Maths.Round(key * 360, 0) * DegreeToDecimal;
            key = Maths.Wrap(key, 0m, 1m);

            // A key that rounds up to a full turn, such as 0.999 (359.64° rounded to 360°), is
            // folded to 0 so it shares the 0° texture.
            if (key.Equals(1))
                return 0;

            return key;
        }

        protected override Bitmap CreateTexture(Size size, int padding, decimal hue, CancellationToken token)
        {
            var bmp = new Bitmap(size.Width + (2 * padding), size.Height + (2 * padding), PixelFormat.Format32bppRgba);
            var deltaColour = 1.0f / (size.Width - 1);
            var deltaSat = 1.0f / (size.Height - 1);

            using (var bits = bmp.Lock())
            {
                for (int i = 0; i < size.Width; ++i)
                {
                    var sat = (i * deltaColour).Clip(0.0f, 1.0f);
                    for (int j = 0; j < size.Height; ++j)
                    {
                        // Rows are counted from the top, so row 0 gets value 1 and the bottom row
                        // gets value 0.
                        var val = ((size.Height - 1 - j) * deltaSat);
                        val = val.Clip(0.0f, 1.0f);

                        var c = new ColorHSB((float)hue * 360, sat, val, 1);
                        bits.SetPixel(i + padding, j + padding, c);
                    }
                }

                if (padding > 0)
                    bits.FrameEdges(padding);
            }

            return bmp;
        }
    }
}
