/*
 * Renders and caches square CIE xy chromaticity diagrams, keyed by an integer luminance between 0
 * and 100. CreateTexture converts each pixel's x and y chromaticity, together with the luminance,
 * through XYZ to RGB. Pixels beyond the diagonal are painted white. It then frames a padding
 * border and, when a blur radius was given, blurs the result.
 */
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.UI.ColourPicker.Models
{
    public sealed class YxyDiagramCache : LazyTextureCache<int>
    {
        public YxyDiagramCache(int lowQuality, int highQuality, int padding, float blurRadius)
          :base(new Size(lowQuality, lowQuality), new Size(highQuality, highQuality), padding)
        {
            // The blur radius is a fraction of the texture width, limited to 0..0.5; e.g. 0.05 at
            // 256 pixels gives 12 pixels.
            BlurRadius = blurRadius.Clip(0f, 0.5f);
        }

        public YxyDiagramCache(int lowQuality, int highQuality, int padding)
          : base(new Size(lowQuality, lowQuality), new Size(highQuality, highQuality), padding)
        {
            BlurRadius = 0f;
        }

        protected override int ProcessKey(int key)
        {
            key = key.Clip(0, 100);

            return key;
        }

        private float BlurRadius { get; }

        protected override Bitmap CreateTexture(Size size, int padding, int key, CancellationToken token)
        {
            var image = new Bitmap(size.Width + 2 * padding, size.Height + 2 * padding, PixelFormat.Format32bppRgba);

            float iX = 1f / (size.Width - 1);
            float iY = 1f / (size.Height - 1);

            int lum = key.Clip(0, 100);

            using (var data = image.Lock())
            {
                for (int i = 0; i < size.Width; i++)
                {
                    for (int j = 0; j < size.Height; j++)
                    {
                        float ux = i * iX;
                        // x grows from 0 at the left to 1 at the right, and y grows from 0 on the
                        // bottom row to 1 on the top row.
                        float uy = 1 - j * iY;

                        // Pixels whose x plus y exceeds 1.1 lie outside the triangle of possible
                        // chromaticities, allowing a 0.1 margin, and are painted white.
                        if (ux + uy > 1.1f)
                        {
                            data.SetPixel(i + padding, j + padding, Colors.White);
                            continue;
                        }

                        // Keeps the chromaticities off zero, because converting Yxy to XYZ divides
                        // by y.
                        ux = ux.Clip(0.001f, 1);
                        uy = uy.Clip(0.001f, 1);

                        ColourConversions.Yxy_Xyz(lum, ux, uy, out float x, out float y, out float z);
                        ColourConversions.Xyz_Rgb(x, y, z, out float r, out float g, out float b);
                        r = r.Clip(0, 1);
                        g = g.Clip(0, 1);
                        b = b.Clip(0, 1);

                        var color = new Color(r, g, b, 1);

                         data.SetPixel(i + padding, j + padding, color);
                    }
                }

                if(padding > 0)
                    data.FrameEdges(padding);

                // The blur is applied last, after the border has been framed; a radius of 0, as
                // set by the shorter constructor, skips it.
                if (BlurRadius > 0f)
                    data.Blur(Imaging.Shaders.BlurProfileType.Gaussian, (int)(BlurRadius * size.Width), (int)(BlurRadius * size.Width), 1);
            }

            return image;
        }
    }
}
