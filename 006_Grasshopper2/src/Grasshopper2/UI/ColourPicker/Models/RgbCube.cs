/*
 * Colour picker model for the sRGB cube, holding a Point4d coordinate in which X is red, Y is
 * blue, Z is green and W is alpha. ToPoint and ToColour convert between Colour values and that
 * layout, and GetChannels and SetChannels expose red, green and blue to the UI in that order.
 * GetTexture draws the face at the current blue level from an RgbCubeCache of 64 and 256 pixel
 * textures with a 2 pixel border.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;

namespace Grasshopper2.UI.ColourPicker.Models
{
    public sealed class RgbCube : AbstractColourCube
    {
        private static readonly Nomen _nomen = (Nomen)("Colour.Models.sRGB" +
          "//Additive Red, Green, and Blue component model." + Environment.NewLine + Environment.NewLine +
          "Due to the inner workings of digital colour displays, RGB is the standard colour model on digital computers, and sRGB is the standard spatial implementation of that model." + Environment.NewLine + Environment.NewLine +
          "Note that sRGB is a gamma-adjusted (γ=2.2) transformation of the linear RGB space, and as such compresses the dark regions of the space, while also unbalancing the interpolation between colours." + Environment.NewLine + Environment.NewLine +
          "The former is good since we do not want to waste large volumes of the cube on dark colours which all look alike, while the latter makes sRGB a poor choice for digital image editing.");

        private readonly RgbCubeCache _cache = new RgbCubeCache(64, 256, 2);
        private static readonly IIcon _icon = StandardIcons.ColourModelRgb();

        public RgbCube(Colour colour)
          : base(_nomen, ToPointStatic(colour), colour) { }

        /// <summary>
        /// Converts to RGB space first, then clips every component to 0..1 so the point lies inside
        /// the unit cube. Index 2 goes to Y and index 1 goes to Z, the same swap that ToColour
        /// reverses.
        /// </summary>
        private static Point4d ToPointStatic(Colour colour)
        {
            colour = colour.WithSpace(Space.Rgb);
            double r = colour[0].Clip(0, 1);
            double g = colour[2].Clip(0, 1);
            double b = colour[1].Clip(0, 1);
            float a = colour.Alpha.Clip(0f, 1f);

            return new Point4d(r, g, b, a);
        }

        protected override Point4d ToPoint(Colour colour)
        {
            return ToPointStatic(colour);
        }

        /// <summary>
        /// Reads Z as green and Y as blue, matching ToPointStatic, and clips again because the
        /// point may lie outside the cube.
        /// </summary>
        protected override Colour ToColour(Point4d point)
        {
            double r = point.X.Clip(0, 1);
            double g = point.Z.Clip(0, 1);
            double b = point.Y.Clip(0, 1);
            double a = point.W.Clip(0, 1);

            return Colour.FromRgb(r, g, b, (float)a);
        }

        public override string Format
        {
            get
            {
                // Lists the components as X, Z, Y so the text reads red, green, blue, e.g. "rgb:
                // 1.00, 0.50, 0.00".
                return $"rgb: {Coordinate.X:0.00}, {Coordinate.Z:0.00}, {Coordinate.Y:0.00}";
            }
        }

        public override IIcon Icon => _icon;
        protected override IMultiResolutionTexture GetTexture()
        {
            // Keys the texture by the blue coordinate; RgbCubeCache rounds it to the nearest 1/255
            // so small moves reuse an existing texture.
            return _cache[(decimal)Coordinate.Y, TextureCacheAccess.QuickNowPrettyLater];
        }

        public override NamedPalette Filter
        {
            get => _cache.Filter;
            set
            {
                // Cached textures are cleared only when a different palette instance is assigned;
                // reassigning the same instance keeps them.
                if (!ReferenceEquals(_cache.Filter, value))
                {
                    _cache.Filter = value;
                    _cache.Clear();
                }
            }
        }

        public override void GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3)
        {
            // Each channel has three decimal places and the range 0 to 1, given in red, green,
            // blue order taken from X, Z, Y.
            channel1 = new UiNumber(3, (decimal)Coordinate.X, 0m, 1m);
            channel2 = new UiNumber(3, (decimal)Coordinate.Z, 0m, 1m);
            channel3 = new UiNumber(3, (decimal)Coordinate.Y, 0m, 1m);
        }

        public override void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3)
        {
            double x = (double)channel1.Value;
            double y = (double)channel2.Value;
            double z = (double)channel3.Value;
            Maths.Clip(0, 1, ref x, ref y, ref z);
            // Channel 2 (green) goes to Z and channel 3 (blue) goes to Y, while alpha is kept from
            // the current coordinate.
            var c = new Point4d(x, z, y, Coordinate.W.Clip(0, 1));

            // State is only reassigned when the clipped point differs, so setting the same values
            // again does nothing.
            if (c != Coordinate)
                AssignCubeState(c, ToColour(c));
        }
    }
}
