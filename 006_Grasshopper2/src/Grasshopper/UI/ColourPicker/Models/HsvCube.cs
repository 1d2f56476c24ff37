/*
 * Backs an HSV colour picker with a cube whose X axis is saturation, Y axis is hue as a 0..1
 * fraction, Z axis is value and W is alpha. A colour is turned into that point when the model is
 * built, and the base class then exposes it as Coordinate. Every drawn slice asks HsvCubeCache for
 * the saturation-by-value image at the current hue. The cache rounds hue to whole degrees, so
 * nearby hues share one bitmap. Assigning a different Filter instance empties the cache.
 */
using System;
using System.Threading;
using Eto.Drawing;
using Rhino.Geometry;
using Grasshopper.Extensions;
using Grasshopper.Imaging;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Icon;

namespace Grasshopper.UI.ColourPicker.Models
{
    public sealed class HsvCube : AbstractColourCube
    {
        private static readonly Nomen _nomen = (Nomen)
            "Colour.Models.HSV//Chromatic Hue, Saturation, and Value model." + Environment.NewLine
            + Environment.NewLine +
            "This colour space is a commonly available one in digital graphics, on the assumption that humans " +
            "find it more intuitive to pick colours along meaningful axes such as tint and luminance, rather than " +
            "the red-green-blue model underlying most colour display hardware. " + Environment.NewLine
            + Environment.NewLine +
            "Note that the luminance, or 'V' axis, is not particularly consistent in the HSV space, with blue " +
            "shades appearing much darker and yellow shades much lighter than their immediate neighbours.";

        private static readonly IIcon _icon = StandardIcons.ColourModelHsv();

        #region Constructor
        public HsvCube(Colour colour)
            : base(_nomen, ColourToPointStatic(colour), colour) { }
        #endregion Constructor

        #region IColourSpace
        public override String Format
        {
            get
            {
                return String.Format("hsv: {0:0}°, {1:0.00}, {2:0.00}",
                    Coordinate.Y * 360.0,
                    Coordinate.X,
                    Coordinate.Z);
            }
        }
        public override IIcon Icon => _icon;
        #endregion IColourSpace

        #region Logic backend

        /// <summary>
        /// Textures are 64 square for the quick pass and 256 square for the later pass, each with a
        /// 2 pixel border.
        /// </summary>
        private readonly HsvCubeCache _cache = new HsvCubeCache(64, 256, 2);

        protected override IMultiResolutionTexture GetTexture()
        {
            // Hue is the only key, because saturation and value are already laid out across the
            // bitmap. ProcessKey snaps the key to whole degrees.
            return _cache[(decimal)Coordinate.Y, TextureCacheAccess.QuickNowPrettyLater];
        }

        public override NamedPalette Filter
        {
            get => _cache.Filter;
            set
            {
                // Reassigning the same palette instance is ignored, so repeated sets don't throw
                // away textures that are already built.
                if (!ReferenceEquals(_cache.Filter, value))
                {
                    _cache.Filter = value;
                    _cache.Clear();
                }
            }
        }


        private static Point4d ColourToPointStatic(Colour colour)
        {
            colour = colour.WithSpace(Space.Hsv);
            // Hue in degrees becomes a wrapped fraction, so 450° gives 1.25 and wraps to 0.25, and
            // -90° wraps to 0.75.
            Double h = Maths.Wrap(colour[0] / 360.0, 0.0, 1.0);
            Double s = colour[1].Clip(0.0, 1.0);
            Double v = colour[2].Clip(0.0, 1.0);
            Single alpha = colour.Alpha.Clip(0f, 1f);
            // The axis order (s, h, v) matches the cache bitmap, with saturation across it and
            // value down it, and hue selecting the slice.
            return new Point4d(s, h, v, alpha);
        }
        protected override Point4d ToPoint(Colour colour) => ColourToPointStatic(colour);
        protected override Colour ToColour(Point4d point)
        {
            // This inverts ColourToPointStatic, so a point Y of 0.25 becomes 90°. Out-of-range X,
            // Z and W are clipped rather than rejected.
            Double h = Maths.Wrap(point.Y, 0.0, 1.0) * 360.0;
            Double s = point.X.Clip(0.0, 1.0);
            Double v = point.Z.Clip(0.0, 1.0);
            Double alpha = point.W.Clip(0.0, 1.0);
            return Colour.FromHsv(h, s, v, (Single)alpha);
        }

        public override void GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3)
        {
            channel1 = new UiNumber(0, (Decimal)Coordinate.Y * 360M, Decimal.Zero, 360M);
            channel2 = new UiNumber(3, (Decimal)Coordinate.X, Decimal.Zero, Decimal.One);
            channel3 = new UiNumber(3, (Decimal)Coordinate.Z, Decimal.Zero, Decimal.One);
        }
        public override void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3)
        {
            // Hue is clipped here instead of wrapped, so a typed 360 stays at 1.0. ToColour wraps
            // it again when it builds the colour.
            Double h = (Double)(Decimal)channel1.Value / 360;
            Double s = (Double)(Decimal)channel2.Value;
            Double v = (Double)(Decimal)channel3.Value;
            Maths.Clip(0.0, 1.0, ref h, ref s, ref v);
            // Alpha is taken from the current Coordinate, because the three channels carry no
            // alpha.
            Point4d point = new Point4d(s, h, v, Coordinate.W);
            // Cube state is reassigned only when the point actually changed.
            if (point != Coordinate)
                AssignCubeState(point, ToColour(point));
        }
        #endregion Logic backend
    }
}

namespace Grasshopper.UI.ColourPicker.Models
{
    public sealed class HsvCubeCache : LazyTextureCache<Decimal>
    {
        /// <summary>
        /// One degree as a fraction of a full turn.
        /// </summary>
        private const Decimal DegreeToDecimal = 1M / 360M;

        public HsvCubeCache(Int32 lowQuality, Int32 highQuality, Int32 padding)
            : base(new Size(lowQuality, lowQuality), new Size(highQuality, highQuality), padding) { }

        protected override Decimal ProcessKey(Decimal key)
        {
            // Rounds the key to the nearest whole degree. For example 0.1234 × 360 = 44.424, which
            // rounds to 44 and becomes 44/360 ≈ 0.1222.
            key = Maths.Round((Decimal)key * 360M, 0) * DegreeToDecimal;
            key = Maths.Wrap(key, Decimal.Zero, Decimal.One);
            // A wrapped result of exactly 1 is folded to 0, so 360° and 0° share one cache entry.
            return key.Equals(Decimal.One) ? Decimal.Zero : key;
        }
        protected override Bitmap CreateTexture(Size size, Int32 padding, Decimal hue, CancellationToken token)
        {
            // The bitmap is larger than the requested size by the padding on every side, and
            // pixels are written offset by that padding.
            Bitmap bitmap = new Bitmap(size.Width + 2 * padding, size.Height + 2 * padding, PixelFormat.Format32bppRgba);
            // Dividing by size - 1 makes the last column reach exactly 1. With a width of 64 the
            // step is 1/63, and column 63 gives saturation 1.
            Single incrementX = 1.0f / (size.Width - 1);
            Single incrementY = 1.0f / (size.Height - 1);
            using (BitmapData data = bitmap.Lock())
            {
                for (Int32 x = 0; x < size.Width; x += 1)
                {
                    Single saturation = (x * incrementX).Clip(0f, 1f);
                    for (Int32 y = 0; y < size.Height; y += 1)
                    {
                        // Rows are inverted so the top row has value 1 and the bottom row has
                        // value 0.
                        Single value = ((size.Height - 1 - y) * incrementY).Clip(0f, 1f);
                        // The fractional hue key is turned back into degrees for ColorHSB.
                        ColorHSB argb = new ColorHSB((Single)hue * 360f, saturation, value);
                        data.SetPixel(x + padding, y + padding, argb);
                    }
                }
                // The border is filled only when padding was requested.
                if (padding > 0)
                    data.FrameEdges(padding);
            }
            return bitmap;
        }
    }
}
