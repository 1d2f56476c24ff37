/*
 * Maps RGB colours to and from points in a unit cube, clamping every component to 0..1. The
 * coordinate stores colour channel 0 in X, channel 2 in Y, channel 1 in Z and alpha in W. ToPoint,
 * ToColour, Format, GetChannels, SetChannels and GetTexture all read and write this same layout,
 * so they agree with each other. The texture cache is keyed on Y, so each slice shows channels 0
 * and 1 at one fixed channel 2 value.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Imaging;
using Grasshopper.Types;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Icon;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using static Grasshopper.UI.ColourPicker.Maths;

namespace Grasshopper.UI.ColourPicker.Models
{
    /// <summary>
    /// Provides an implementation of the sRGB (Red, Green, Blue) colour space as a cubic
    /// colour as a point-distribution.
    /// </summary>
    public sealed class RgbCube : AbstractColourCube
    {
        #region Fields
        // .......................................................................

        private static readonly Nomen _nomen = (Nomen)(
            "Colour.Models.sRGB//Additive Red, Green, and Blue component model." +
            Environment.NewLine + Environment.NewLine +
            "Due to the inner workings of digital colour displays, RGB is the standard colour model on digital computers, " +
            "and sRGB is the standard spatial implementation of that model." +
            Environment.NewLine + Environment.NewLine +
            "Note that sRGB is a gamma-adjusted (γ=2.2) transformation of the linear RGB space, and as such compresses " +
            "the dark regions of the space, while also unbalancing the interpolation between colours." +
            Environment.NewLine + Environment.NewLine +
            "The former is good since we do not want to waste large volumes of the cube on dark colours which all look alike, " +
            "while the latter makes sRGB a poor choice for digital image editing.");

        /// <summary>
        /// One icon object shared by all instances.
        /// </summary>
        private static readonly IIcon _icon = StandardIcons.ColourModelRgb();

        /// <summary>
        /// Each instance owns its cache of 64 and 256 pixel textures with padding 2, so clearing it
        /// on a Filter change affects only this cube.
        /// </summary>
        private readonly RgbCubeCache _cache = new RgbCubeCache(64, 256, 2);

        // .......................................................................
        #endregion

        #region AbstractColourCube overrides
        // .......................................................................

        ///<inheritdoc/>
        public RgbCube(Colour colour) : base(_nomen, ToPointStatic(colour), colour)
        {

        }

        // .......................................................................
        #endregion

        #region AbstractColourCube methods
        // .......................................................................

        /// <summary>
        /// Static inverse colour mapping.
        /// </summary>
        /// <param name="colour">Colour</param>
        private static Point4d ToPointStatic(Colour colour)
        {
            // After conversion, indices 0, 1 and 2 are the RGB channels, and each is clamped
            // before use.
            colour = colour.WithSpace(Space.Rgb);
            double x = colour[0].Clip(0, 1);
            double z = colour[2].Clip(0, 1);
            double y = colour[1].Clip(0, 1);
            float a = colour.Alpha.Clip(0, 1);

            // Local y (channel 1) goes into Z and local z (channel 2) goes into Y. For example,
            // colour (0.2, 0.5, 0.9) becomes point (0.2, 0.9, 0.5).
            return new Point4d(x, z, y, a);
        }

        ///<inheritdoc/>
        protected override Point4d ToPoint(Colour colour)
        {
            return ToPointStatic(colour);
        }

        ///<inheritdoc/>
        protected override Colour ToColour(Point4d point)
        {
            // Undoes the layout: here b reads Z, which holds channel 1, and g reads Y, which holds
            // channel 2.
            double r = point.X.Clip(0, 1);
            double b = point.Z.Clip(0, 1);
            double g = point.Y.Clip(0, 1);
            double a = point.W.Clip(0, 1);

            // Passing r, b, g restores channel order, so point (0.2, 0.9, 0.5) gives back (0.2,
            // 0.5, 0.9) with its alpha.
            return Colour.FromRgb(r, b, g, (float)a);
        }

        // .......................................................................
        #endregion

        #region ColourBase overrides
        // .......................................................................

        ///<inheritdoc/>
        public override string Format => $"rgb: {Coordinate.X:0.00}, {Coordinate.Z:0.00}, {Coordinate.Y:0.00}";

        ///<inheritdoc/>
        public override IIcon Icon => _icon;

        ///<inheritdoc/>
        public override NamedPalette Filter
        {
            get => _cache.Filter;
            set
            {
                // Reference comparison: only a different palette object clears the cached
                // textures.
                if (!ReferenceEquals(_cache.Filter, value))
                {
                    _cache.Filter = value;
                    _cache.Clear();
                }
            }
        }

        ///<inheritdoc/>
        public override void GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3)
        {
            // Listed as X, Z, Y so the editor shows colour channels 0, 1 and 2 in order, each over
            // 0..1.
            channel1 = new UiNumber(3, (decimal)Coordinate.X, 0, 1);
            channel2 = new UiNumber(3, (decimal)Coordinate.Z, 0, 1);
            channel3 = new UiNumber(3, (decimal)Coordinate.Y, 0, 1);
        }

        ///<inheritdoc/>
        public override void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3)
        {
            // g and b take editor channels 1 and 2, which are written into Z and Y below to match
            // ToPointStatic.
            double r = (double)channel1.Value;
            double g = (double)channel2.Value;
            double b = (double)channel3.Value;
            Maths.Clip(0.0, 1.0, ref r, ref g, ref b);

            // Alpha is kept from the current coordinate because the channels carry none.
            var point = new Point4d(r, b, g, Coordinate.W.Clip(0, 1));
            // Writing back unchanged values skips AssignCubeState.
            if (point != Coordinate)
                AssignCubeState(point, ToColour(point));
        }

        // .......................................................................
        #endregion
        #region AbstractColourCube methods
        // .......................................................................

        ///<inheritdoc/>
        protected override IMultiResolutionTexture GetTexture() => _cache[(decimal)Coordinate.Y, TextureCacheAccess.QuickNowPrettyLater];

        // .......................................................................
        #endregion
    }
}
