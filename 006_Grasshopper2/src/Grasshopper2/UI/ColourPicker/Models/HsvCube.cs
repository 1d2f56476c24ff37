/*
 * Represents a colour as a point with saturation in X, hue in Y (as a fraction of a full turn),
 * value in Z and alpha in W, and converts both ways between that point and a Colour. The picker
 * texture comes from a cache keyed only on hue, so each hue gets one saturation-by-value square.
 * The UI channels show hue in degrees and the other two on 0 to 1, and writing them back rebuilds
 * the point while keeping the current alpha.
 */
using System;

using Rhino.Geometry;

using Eto.Drawing;

using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.UI.ColourPicker.Models
{
    using numeric = System.Single;

    /// <summary>
    /// A colour space in Hue, Saturation, Value (HSV) coordinates. This is 
    /// also sometimes knows as Hue, Saturation, and Brightness (HSB), but 
    /// is technically the same thing.
    /// </summary>
    public sealed class HsvCube : AbstractColourCube
    {
        /// <summary>
        /// Textures are 64 pixels square at low quality and 256 at high quality, with a 2 pixel
        /// border.
        /// </summary>
        private readonly HsvCubeCache _cache = new HsvCubeCache(64, 256, 2);

        public HsvCube(Colour colour) : base(_nomen, ColourToPointStatic(colour), colour)
        {
        }

        public override string Format
        {
            get { return string.Format("hsv: {0:0}°, {1:0.00}, {2:0.00}", Coordinate.Y * 360, Coordinate.X, Coordinate.Z); }
        }

        public override Icon.IIcon Icon
        {
            get { return _icon; }
        }

        protected override IMultiResolutionTexture GetTexture()
        {
            // Only hue selects the texture; saturation and value are positions within it.
            return _cache[(decimal)Coordinate.Y, TextureCacheAccess.QuickNowPrettyLater];
        }

        public override NamedPalette Filter
        {
            get { return _cache.Filter; }
            set
            {
                // Cached textures are cleared only when a different palette instance is assigned;
                // assigning the same instance again keeps them.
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

            // Hue is stored as a fraction of 360 degrees, so 90° becomes 0.25 on the Y axis; the
            // other channels are clipped rather than wrapped.
            double hue = Maths.Wrap(colour[0] / 360.0, 0, 1);
            double saturation = colour[1].Clip(0.0, 1.0);
            double value = colour[2].Clip(0.0, 1.0);
            var alpha = colour.Alpha.Clip(0.0f, 1.0f);

            // Saturation goes in X and hue in Y, the same order that Format, GetChannels and
            // ToColour read back.
            return new Point4d(saturation, hue, value, alpha);
        }

        protected override Point4d ToPoint(Colour colour)
        {
            return ColourToPointStatic(colour);
        }

        protected override Colour ToColour(Point4d point)
        {
            double hue = Maths.Wrap(point.Y, 0, 1) * 360;
            double saturation = point.X.Clip(0, 1);
            double value = point.Z.Clip(0, 1);
            double alpha = point.W.Clip(0, 1);

            return Colour.FromHsv(hue, saturation, value, (float)alpha);
        }

        public override void GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3)
        {
            // Hue is shown with no decimals in 0 to 360, while saturation and value use three
            // decimals in 0 to 1.
            channel1 = new UiNumber(0, (decimal)Coordinate.Y * 360, 0, 360);
            channel2 = new UiNumber(3, (decimal)Coordinate.X, 0, 1);
            channel3 = new UiNumber(3, (decimal)Coordinate.Z, 0, 1);
        }
        public override void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3)
        {
            double hue = (double)channel1.Value / 360;
            double sat = (double)channel2.Value;
            double val = (double)channel3.Value;

            // Hue is clipped here rather than wrapped, so an entry of 360 stays at 1.0 instead of
            // becoming 0; ToColour treats both as the same hue.
            Maths.Clip(0.0, 1.0, ref hue, ref sat, ref val);

            // Alpha is not a UI channel, so the current one is carried over, and state changes
            // only when some coordinate actually differs.
            var newCoord = new Point4d(sat, hue, val, Coordinate.W);
            if (newCoord != Coordinate)
                AssignCubeState(newCoord, ToColour(newCoord));
        }

        private static readonly Nomen _nomen = 
            "Colour.Models.HSV" + "//" + "Chromatic Hue, Saturation, and Value model." + Environment.NewLine +
            Environment.NewLine +
            "This colour space is a commonly available one in digital graphics, on the assumption " +
            "that humans find it more intuitive to pick colours along meaningful axes such as tint " +
            "and luminance, rather than the red-green-blue model underlying most colour display hardware. " + 
            Environment.NewLine +
            Environment.NewLine +
            "Note that the luminance, or 'V' axis, is not particularly consistent in the HSV space, with blue " +
            "shades appearing much darker and yellow shades much lighter than their immediate neighbours.";

        private static readonly IIcon _icon = StandardIcons.ColourModelHsv();
    }
}
