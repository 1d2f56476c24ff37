/*
 * Renders the CMY cube texture as three overlapping ink halftone screens. CmyCubeCache turns a
 * magenta value into a quantised cache key. It then builds a CmyHalftone whose screen angles and
 * magenta level follow that key, rasterises its ShaderDelegate through ColourMap and blurs the
 * result. Each HalftoneRaster is a rotated square lattice of round dots, and its thresholded value
 * gives one channel's ink coverage at a pixel.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Imaging;
using System;
using System.Threading;

namespace Grasshopper.UI.ColourPicker.Models
{
    #region CmyCubeCache

    public sealed class CmyCubeCache : LazyTextureCache<decimal>
    {
        private static readonly decimal ByteToDecimal = 1.0m / 255.0m;

        public CmyCubeCache(int lowQuality, int highQuality, int padding)
          : base
          (
            lowQuality: new Size(lowQuality, lowQuality),
            highQuality: new Size(highQuality, highQuality),
            padding: padding
          )
        { }

        protected override decimal ProcessKey(decimal key)
        {
            // The key is snapped to 1/255 steps before clipping: 0.5 gives round(127.5) = 128, so
            // the key becomes 128/255 ≈ 0.502.
            key = Math.Round(key * 255m, MidpointRounding.AwayFromZero) * ByteToDecimal;
            key = key.Clip(0m, 1m);
            return key;
        }

        protected override Bitmap CreateTexture(Size size, int padding, decimal key, CancellationToken token)
        {
            // The screen angles shift with magenta: key 0.5 gives factor 10, so cyan sits at 0°,
            // magenta at 27° and yellow at 62°. Dot spacing uses integer division of the width by
            // 30, which gives 4 pixels at 128 and 12 at 360.
            float factor = (float)(key * 20.0m);
            CmyHalftone shader = new CmyHalftone
            (
              size: size.Width / 30,
              cyanAngle: -10.0f + factor,
              magentaAngle: 25.0f + 0.2f * factor,
              yellowAngle: 55.0f + 0.7f * factor
            )
            { MagentaNorm = (float)key };

            Bitmap bmp = ColourMap.CreateFromDelegate(size.Width, size.Height, shader.ShaderDelegate).ToBitmap();
            using (BitmapData data = bmp.Lock())
            {
                data.Blur(BlurProfile.Gaussian, 2, 2, 1);
                if (padding > 0)
                {
                    data.FrameEdges(padding);
                }
            }
            return bmp;
        }
    }

    #endregion CmyCubeCache

    #region HalftoneRaster

    internal struct HalftoneRaster
    {
        private readonly float _ax, _ay;
        private readonly float _bx, _by;
        private readonly float _factor;

        public HalftoneRaster(float size, float angle)
        {
            // The size is inverted so lattice coordinates advance by one per dot cell, and the
            // basis is then rotated by the angle, given in degrees.
            size = 1.0f / size;
            angle = (float)Math.PI * (angle / 180.0f);

            _ax = size * (float)Math.Cos(angle);
            _ay = size * (float)Math.Sin(angle);
            _bx = -_ay;
            _by = _ax;

            _factor = 3.0f;
        }

        public float ValueAt(float x, float y)
        {
            float i = _ax * x + _bx * y;
            float j = _ay * x + _by * y;

            float di = (float)Math.Round(i, MidpointRounding.AwayFromZero);
            float dj = (float)Math.Round(j, MidpointRounding.AwayFromZero);

            // fi and fj are the offset from the nearest dot centre in cell units, each within
            // [-0.5, 0.5].
            float fi = i - di;
            float fj = j - dj;

            float d2 = fi * fi + fj * fj;
            float f = d2 * _factor;

            // The dot value is 1 at the centre and falls to 0 at squared distance 1/3. For
            // example, offset (0.25, 0) gives 1 − 0.1875 = 0.8125.
            return 1.0f - f.Clip(0f, 1f);
        }

        public float ValueAt(float x, float y, float threshold)
        {
            float v = ValueAt(x, y);
            // Stretches [threshold, min(2·threshold, 1)] onto [0, 1]. With threshold 0.75 the
            // value 0.8125 becomes 0.25, and with threshold 0.25 it saturates to 1, so lower
            // thresholds print larger dots.
            float m = (threshold * 2.0f).Clip(0f, 1f);

            return ((v - threshold) / (m - threshold)).Clip(0f, 1f);
        }
    }

    #endregion HalftoneRaster

    #region CmyHalftone

    internal sealed class CmyHalftone
    {
        private HalftoneRaster _c, _m, _y;

        public CmyHalftone(float size, float cyanAngle, float magentaAngle, float yellowAngle)
        {
            _c = new HalftoneRaster(size, cyanAngle);
            _m = new HalftoneRaster(size, magentaAngle);
            _y = new HalftoneRaster(size, yellowAngle);
        }

        public Color ColourAt(float x, float y, float hintC, float hintM, float hintY)
        {
            var c = _c.ValueAt(x, y, hintC);
            var m = _m.ValueAt(x, y, hintM);
            var y2 = _y.ValueAt(x, y, hintY);

            // Black ink is fixed at zero and alpha at one.
            return new ColorCMYK(c, m, y2, 0f, 1f);
        }

        internal float MagentaNorm { get; set; }
        internal Color ShaderDelegate(int x, int y, double uNorm, double vNorm)
        {
            // The cyan threshold falls as uNorm grows and the yellow threshold rises with vNorm,
            // while magenta is uniform over the image and comes from MagentaNorm.
            return ColourAt(x, y, 1f - (float)uNorm, 1f - this.MagentaNorm, (float)vNorm);
        }
    }

    #endregion CmyHalftone
}
