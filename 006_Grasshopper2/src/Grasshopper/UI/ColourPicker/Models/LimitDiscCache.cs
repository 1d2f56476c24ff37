using Grasshopper.Imaging;
using System;
using Eto.Drawing;
using System.Threading;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;

namespace Grasshopper.UI.ColourPicker.Models
{
    /// <summary>
    /// Provides an implementation of <see cref="LazyTextureCache{K}"/> which both renders and 
    /// caches disc limit textures at specified resolutions.
    /// </summary>
    public sealed class LimitDiscCache : LazyTextureCache<RadialPalette>
    {
        #region Instance
        // .......................................................................

        /// <summary>
        /// CTor.
        /// </summary>
        /// <param name="lowQuality">Width/height for low quality textures.</param>
        /// <param name="highQuality">Width/height for high quality textures.</param>
        /// <param name="padding">Width/height of texture padding.</param>
        public LimitDiscCache(int lowQuality, int highQuality, int padding) :
            base(new Size(lowQuality, lowQuality), new Size(highQuality, highQuality), padding)
        {
            // Note: Each texture averages at around .25 MB in memory.
            CacheLimit = 10;
        }

        // .......................................................................
        #endregion

        #region LazyTextureCache methods
        // .......................................................................

        ///<inheritdoc/>
        protected override Bitmap CreateTexture(Size size, int padding, RadialPalette palette, CancellationToken token)
        {
            // The texture is padded on all sides like the other caches.
            var b = new Bitmap(size.Width + 2 * padding, size.Height + 2 * padding, PixelFormat.Format32bppRgba);

            using (var bs = b.Lock())
            {
                // Centre and scale map the pixel grid onto -1..1; r is the size of one pixel in
                // disc units, e.g. 256 pixels give 2/256.
                double x0 = size.Width * .5;
                double y0 = size.Height * .5;
                double r = 2.0 / Math.Min(size.Width, size.Height);

                // These loops run over the unpadded size and offset the written pixel by padding,
                // like the cube caches.
                for (int xp = 0; xp < size.Width; ++xp)
                {
                    for (int yp = 0; yp < size.Height; ++yp)
                    {
                        double x = (xp - x0) * r;
                        double y = (yp - y0) * r;
                        double d = x * x + y * y;

                        // Points outside the unit disc are pushed radially onto the rim, so the
                        // corners repeat the rim colour instead of sampling past it.
                        if (d > 1.0)
                        {
                            double f = 1.0 / Math.Sqrt(d);
                            x *= f;
                            y *= f;
                        }

                        // Every sample passed in here satisfies x² + y² ≤ 1.
                        var colour = palette.ColourAtOrthogonal(x, y);
                        bs.SetPixel(xp + padding, yp + padding, colour);
                    }
                }

                // Fills the border from the edge pixels.
                if (padding > 0)
                    bs.FrameEdges(padding);
            }

            return b;
        }

        // .......................................................................
        #endregion
    }
}
