/*
 * Renders and caches square slices of the CIE Lab colour space for the colour picker, one slice
 * per lightness value. LazyTextureCache calls ProcessKey to normalise a requested lightness, then
 * calls CreateTexture to paint that slice as a bitmap. In the bitmap, a runs across the width and
 * b runs down the height, with a border of padding pixels on every side.
 */
using System;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.UI.ColourPicker.Models
{
    public sealed class LabCubeCache : LazyTextureCache<decimal>
    {
        public LabCubeCache(int lowQuality, int highQuality, int padding)
          : base(new Size(lowQuality, lowQuality), new Size(highQuality, highQuality), padding) { }

        protected override decimal ProcessKey(decimal key)
        {
            // Snaps the key to two decimals so nearby lightness values share one texture, e.g.
            // 0.456 becomes 45.6, rounds to 46, and returns 0.46.
            key = Math.Round(key * 100, MidpointRounding.AwayFromZero) / 100;

            key = key.Clip(0, 1);

            return key;
        }

        protected override Bitmap CreateTexture(Size size, int padding, decimal key, CancellationToken token)
        {
            var image = new Bitmap(size.Width + 2 * padding, size.Height + 2 * padding, PixelFormat.Format32bppRgba);

            // Per-pixel steps divide by size minus one so the last column and row land exactly on
            // the ends of the a and b ranges.
            float aI = 1f / (size.Width - 1);
            float bI = 1f / (size.Height - 1);
            float lF = 100f * (float)key;

            using (var data = image.Lock())
            {
                for (int i = 0; i < size.Width; i++)
                {
                    float aF = -100f + 200f * (i * aI);

                    for (int j = 0; j < size.Height; j++)
                    {
                        // b runs from +100 on the top row to -100 on the bottom row, while a runs
                        // from -100 at the left to +100 at the right.
                        float bF = 100f - 200f * (j * bI);

                        ColourConversions.Lab_Xyz(lF, aF, bF, out float x, out float y, out float z);
                        ColourConversions.Xyz_Rgb(x, y, z, out float r, out float g, out float b);
                        // Lab values outside the displayable RGB gamut produce channels beyond
                        // 0..1, so each channel is clipped rather than the pixel being skipped.
                        r = r.Clip(0, 1);
                        g = g.Clip(0, 1);
                        b = b.Clip(0, 1);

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
