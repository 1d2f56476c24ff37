/*
 * Presents the CMY colour model as a cube whose point holds cyan, magenta and yellow in X, Y and
 * Z, with alpha in W, on top of AbstractColourCube. Colours become points through the static
 * ColourToPointStatic, which the constructor also uses, and points become colours through
 * Colour.FromCmy. The channel methods show each axis as a 0–100 percentage. The texture comes from
 * a CmyCubeCache keyed by the magenta value, and assigning a different Filter palette empties that
 * cache so textures are rebuilt with it.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Imaging;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Icon;
using Rhino.Geometry;
using System;

namespace Grasshopper.UI.ColourPicker.Models
{
    /// <summary>
    /// Descibes a colour cube defined by its cyan, magenta and yellow primaries.
    /// </summary>
    public sealed class CmyCube : AbstractColourCube
    {
        #region Constructor

        /// <summary>
        /// The static converter gives the same point as the ToPoint override without touching
        /// instance state, and the base also receives the unconverted colour.
        /// </summary>
        public CmyCube(Colour colour)
          : base(_nomen, ColourToPointStatic(colour), colour)
        { }

        #endregion Constructor

        #region Caching

        /// <summary>
        /// Low quality textures are 128 pixels square and high quality ones 360, with no padding
        /// frame.
        /// </summary>
        private readonly CmyCubeCache _cache = new CmyCubeCache(128, 360, 0);
        public override NamedPalette Filter
        {
            get => _cache.Filter;
            set
            {
                // The palettes are compared by reference: assigning the same palette instance
                // keeps the cached textures, while any other instance, null included, clears them.
                if (!ReferenceEquals(_cache.Filter, value))
                {
                    _cache.Filter = value;
                    _cache.Clear();
                }
            }
        }

        #endregion Caching

        #region Constants

        static Point4d ColourToPointStatic(Colour colour)
        {
            colour = colour.WithSpace(Space.Cmy);

            double c = colour[0];
            double m = colour[1];
            double y = colour[2];
            // Only alpha is clipped here; the three CMY channels are used as the conversion
            // returns them.
            float a = colour.Alpha.Clip(0f, 1f);

            return new Point4d(c, m, y, a);
        }

        private static readonly Nomen _nomen = (Nomen)(
          "Colour.Models.CMY//Subtractive Cyan, Magenta, and Yellow ink model." + Environment.NewLine +
          Environment.NewLine +
          "This colour space is the inverse of the sRGB space and does not accurately approximate the behaviour of physical colour reproduction. For a decent simulation of colour printing, detailed information regarding both the inks and the substrate is required.");
        private static readonly IIcon _icon = StandardIcons.ColourModelCmy();

        #endregion Constants

        #region Common Interface

        protected override Point4d ToPoint(Colour colour)
        { return ColourToPointStatic(colour); }

        protected override Colour ToColour(Point4d point)
        { return Colour.FromCmy(point.X, point.Y, point.Z, (float)point.W); }

        #endregion Common Interface

        #region Properties

        /// <summary>
        /// Each channel is shown as a whole percentage, for example 0.456 becomes 46%.
        /// </summary>
        public override string Format
        { get { return $"CMY: {Coordinate.X * 100.0:0}%, {Coordinate.Y * 100.0:0}%, {Coordinate.Z * 100.0:0}%"; } }

        public override IIcon Icon { get { return _icon; } }

        #endregion Properties

        #region Texturing

        protected override IMultiResolutionTexture GetTexture()
        { return _cache[(decimal)Coordinate.Y, TextureCacheAccess.PrettyNow]; }

        #endregion Texturing

        #region Commands

        public override void GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3)
        {
            channel1 = new UiNumber(0, (decimal)Coordinate.X * 100.0m, 0.0m, 100.0m);
            channel2 = new UiNumber(0, (decimal)Coordinate.Y * 100.0m, 0.0m, 100.0m);
            channel3 = new UiNumber(0, (decimal)Coordinate.Z * 100.0m, 0.0m, 100.0m);
        }

        public override void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3)
        {
            // The percentages are turned back into [0,1] without clamping, and alpha is carried
            // over from the current coordinate.
            double x = (double)channel1.Value * 0.01;
            double y = (double)channel2.Value * 0.01;
            double z = (double)channel3.Value * 0.01;
            Point4d coordinate = new Point4d(x, y, z, Coordinate.W);

            // The cube state is reassigned only when a value actually changed, so setting the same
            // numbers again does nothing.
            if (coordinate != Coordinate)
            {
                this.AssignCubeState(coordinate, this.ToColour(coordinate));
            }
        }

        #endregion Commands
    }
}
