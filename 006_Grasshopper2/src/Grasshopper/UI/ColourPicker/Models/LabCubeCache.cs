/*
 * Renders and caches square a*-b* slices of L*a*b* space, one per lightness key. ProcessKey snaps
 * keys to 0..1 in steps of 0.01, so at most 101 slices exist. CreateTexture fills each slice by
 * converting every pixel's Lab value through XYZ to RGB.
 */
using Grasshopper.Imaging;
using System;
using Eto.Drawing;
using System.Threading;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Number = System.Decimal;

namespace Grasshopper.UI.ColourPicker.Models
{
    /// <summary>
    /// Provides an implementation of <see cref="LazyTextureCache{K}"/> which both renders and 
    /// caches L*a*b* colour textures at specified resolutions.
    /// </summary>
    public sealed class LabCubeCache : LazyTextureCache<Number>
    {
        #region Instance
        // .......................................................................

        /// <summary>
        /// CTor.
        /// </summary>
        /// <param name="lowQuality">Width/height for low quality textures.</param>
        /// <param name="highQuality">Width/height for high quality textures.</param>
        /// <param name="padding">Width/height of texture padding.</param>
        public LabCubeCache(int lowQuality, int highQuality, int padding) :
            base(new Size(lowQuality, lowQuality), new Size(highQuality, highQuality), padding)
        {

        }

        // .......................................................................
        #endregion

        #region LazyTextureCache methods
        // .......................................................................

        ///<inheritdoc/>
        protected override Number ProcessKey(Number key)
        {
            // Rounds to hundredths: 0.4372 becomes 0.44, and 0.125 becomes 0.13 because midpoints
            // round away from zero.
            key = Math.Round(key * 100, MidpointRounding.AwayFromZero) * .01M; // Two decimal places should suffice
            // Clamping after rounding pulls keys such as 1.004 or -0.2 back into 0..1.
            key = key.Clip(0, 1);

            return key;
        }

        ///<inheritdoc/>
        protected override Bitmap CreateTexture(Size size, int padding, Number key, CancellationToken token)
        {
            // The pixel grid is inset by padding on every side, so size 256 with padding 2 gives a
            // 260 by 260 bitmap.
            var bitmap = new Bitmap(size.Width + 2 * padding, size.Height + 2 * padding, PixelFormat.Format32bppRgba);
            // The first column maps to 0 and the last to 1; at width 64, x=63 gives exactly 1.
            float dx = 1f / (size.Width - 1);
            float dy = 1f / (size.Height - 1);
            float Y = 100f * (float)key;

            using (var pixels = bitmap.Lock())
            {
                for (int x = 0; x < size.Width; ++x)
                {
                    // a runs from -100 at the left edge to +100 at the right edge.
                    float a = -100f + 200f * (x * dx);

                    for (int y = 0; y < size.Height; ++y)
                    {
                        // b runs top-down, from +100 on the first row to -100 on the last.
                        float b = 100f - 200f * (y * dy);
                        float r, g, b_;

                        // r, g and b_ first receive XYZ values, then the next call overwrites them
                        // with RGB.
                        ColourConversions.Lab_Xyz(Y, a, b, out r, out g, out b_);
                        ColourConversions.Xyz_Rgb(r, g, b_, out r, out g, out b_);

                        // Out-of-gamut colours are clamped rather than skipped, so every pixel is
                        // filled and opaque.
                        r = r.Clip(0, 1);
                        g = g.Clip(0, 1);
                        b_ = b_.Clip(0, 1);

                        var colour = new Color(r, g, b_, 1.0f);
                        pixels.SetPixel(x + padding, y + padding, colour);
                    }
                }

                if (padding > 0)
                    pixels.FrameEdges(padding);
            }

            return bitmap;
        }

        // .......................................................................
        #endregion
    }
}
