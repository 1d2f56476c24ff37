using Grasshopper.Imaging;
using Eto.Drawing;
using System.Threading;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;

namespace Grasshopper.UI.ColourPicker.Models
{
    /// <summary>
    /// Provides an implementation of <see cref="LazyTextureCache{K}"/> which both renders and 
    /// caches diagram textures at specified resolutions.
    /// </summary>
    public sealed class YxyDiagramCache : LazyTextureCache<int>
    {
        #region Instance
        // .......................................................................

        /// <summary>
        /// Radius of blur relative to diagram width. 
        /// If 0, no blurring is applied.
        /// Default is 0.
        /// </summary>
        private float BlurRadius { get; }


        /// <summary>
        /// CTor.
        /// </summary>
        /// <param name="lowQuality">Width/height for low quality textures.</param>
        /// <param name="highQuality">Width/height for high quality textures.</param>
        /// <param name="padding">Width/height of texture padding.</param>
        /// <param name="blurRadius">Radius of blur relative to diagram width. 
        /// If 0, no blurring is applied.</param>
        public YxyDiagramCache(int lowQuality, int highQuality, int padding, float blurRadius) :
             base(new Size(lowQuality, lowQuality), new Size(highQuality, highQuality), padding)
        {
            // Values above one half are clipped, because at that size the kernel is already
            // effectively constant.
            BlurRadius = blurRadius.Clip(0, 1 / 2f);
            /*
             * Indeed, we don't need r>0.5=1/2 since in this case the kernel will be effectively a constant.
             */
        }

        /// <summary>
        /// CTor, with no blurring.
        /// </summary>
        /// <param name="lowQuality">Width/height for low quality textures.</param>
        /// <param name="highQuality">Width/height for high quality textures.</param>
        /// <param name="padding">Width/height of texture padding.</param>
        public YxyDiagramCache(int lowQuality, int highQuality, int padding) :
            base(new Size(lowQuality, lowQuality), new Size(highQuality, highQuality), padding)
        {
            // Zero means the blur step is skipped.
            BlurRadius = 0;
        }
        // .......................................................................
        #endregion

        #region LazyTextureCache methods
        // .......................................................................

        ///<inheritdoc/>
        protected override int ProcessKey(int key)
        {
            // The key is used directly as the luminance Y, so only the integers 0..100 can be
            // cache entries.
            key = key.Clip(0, 100);
            return key;
        }

        ///<inheritdoc/>
        protected override Bitmap CreateTexture(Size size, int padding, int key, CancellationToken token)
        {
            var bitmap = new Bitmap(size.Width + 2 * padding, size.Height + 2 * padding, PixelFormat.Format32bppRgba);
            // Using size - 1 steps makes the first and last pixels hit exactly 0 and 1.
            float dx = 1f / (size.Width - 1);
            float dy = 1f / (size.Height - 1);
            int Y = key.Clip(0, 100);

            using (var pixels = bitmap.Lock())
            {
                for (int x = 0; x < size.Width; ++x)
                {
                    for (int y = 0; y < size.Height; ++y)
                    {
                        float i = x * dx;// y increases with decreasing distance to the horizontal boundary
                        // Flipped so j is 1 at the top row.
                        float j = 1 - y * dy;// x increases with decreasing distance to the vertical boundary

                        // Pixels past the x + y = 1 diagonal, with 0.1 of slack, are left white
                        // rather than converted.
                        if ((i + j) > 1.1f)
                        {
                            /*
                             * This ensures floating point errors in the computation
                             * of bitmap dimensions do not lead to renders with empty
                             * areas (in particular we only feed x+y<=1 "chromaticity"
                             * coordinates to the conversion in the next few lines).
                             * Without this, there were noticeable 1px large empty
                             * sections at the horizontal and vertical boundaries
                             * of the Yxy diagram.
                             */
                            pixels.SetPixel(x + padding, y + padding, Colors.White);
                        }
                        else
                        {
                            // Values are always first converted/clipped to float
                            i = i.Clip(0.001f, 1);
                            // The 0.001 lower bound keeps the chromaticity coordinates from
                            // reaching zero.
                            j = j.Clip(0.001f, 1);

                            float r, g, b;

                            ColourConversions.Yxy_Xyz(Y, i, j, out r, out g, out b);
                            ColourConversions.Xyz_Rgb(r, g, b, out r, out g, out b);

                            // Out-of-gamut RGB results are clamped to displayable values.
                            r = r.Clip(0, 1);
                            g = g.Clip(0, 1);
                            b = b.Clip(0, 1);

                            var colour = new Color(r, g, b, 1.0f);
                            pixels.SetPixel(x + padding, y + padding, colour);
                        }
                    }
                }

                // Padding is filled before blurring, so the blur also spreads into the border
                // ring.
                if (padding > 0)
                    pixels.FrameEdges(padding);
                // The blur radius is a fraction of the width, e.g. 0.05 at 256 pixels gives 12
                // pixels.
                if (BlurRadius > 0)
                    /*
                     * Integer rounding errors here are no big deal (order 1px).
                     */
                    pixels.Blur(BlurProfile.Gaussian, (int)(BlurRadius * size.Width), (int)(BlurRadius * size.Width));
            }

            return bitmap;
        }

        // .......................................................................
        #endregion
    }
}
