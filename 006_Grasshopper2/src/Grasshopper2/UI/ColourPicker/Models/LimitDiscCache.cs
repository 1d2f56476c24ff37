/*
 * Renders and caches disc images of a RadialPalette, keeping at most ten palettes (CacheLimit).
 * CreateTexture maps each pixel to coordinates where the shorter half-side of the image has length
 * 1. It asks the palette for the colour at that point and fills a border of padding pixels around
 * the disc.
 */
using System;
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.UI.ColourPicker.Models
{
    public sealed class LimitDiscCache : LazyTextureCache<RadialPalette>
    {
        public LimitDiscCache(int lowQuality, int highQuality, int padding)
          : base(new Size(lowQuality, lowQuality), new Size(highQuality, highQuality), padding)
        {
            CacheLimit = 10;
        }

        protected override Bitmap CreateTexture(Size size, int padding, RadialPalette palette, CancellationToken token)
        {
            var image = new Bitmap(size.Width + 2 * padding, size.Height + 2 * padding, PixelFormat.Format32bppRgba);

            using (var data = image.Lock())
            {
                double cx = size.Width * 0.5;
                double cy = size.Height * 0.5;
                // This scale turns pixel offsets from the centre into unit coordinates; for a 64
                // by 64 image it is 1/32, so column 0 gives dx = -1.
                double ux = 2d / Math.Min(size.Width, size.Height);

                for (int i = 0; i < size.Width; i++)
                {
                    for (int j = 0; j < size.Height; j++)
                    {
                        double dx = (i - cx) * ux;
                        double dy = (j - cy) * ux;
                        double ld = (dx * dx) + (dy * dy);

                        // Points outside the unit circle are pulled onto its rim, so the corners
                        // repeat the rim colour. For example, corner (0,0) at size 64 has length
                        // squared 2 and becomes (-0.707, -0.707).
                        if (ld > 1)
                        {
                            double lI = 1 / Math.Sqrt(ld);
                            dx *= lI;
                            dy *= lI;
                        }

                        var color = palette.ColourAtOrthogonal(dx, dy);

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
