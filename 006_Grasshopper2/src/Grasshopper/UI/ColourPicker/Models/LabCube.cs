/*
 * Maps colours to and from points in a unit cube. X holds a*, Y holds lightness L*, Z holds b* and
 * W holds alpha. The constructor and ToPoint both use the static mapping, and ToColour reverses
 * it. GetChannels and SetChannels expose the same coordinate for editing, with L in 0..100 and a
 * and b in -100..100. The per-instance texture cache is keyed on the Y coordinate, so each
 * lightness level gets its own a-b slice. Assigning a different palette object to Filter empties
 * that cache.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Imaging;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Icon;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using static Grasshopper.UI.ColourPicker.Maths;

namespace Grasshopper.UI.ColourPicker.Models
{
    /// <summary>
    /// Provides an implementation of the CIE L*a*b* (Luminance, A-B opposition) colour space as a cubic
    /// colour as a point-distribution.
    /// </summary>
    public sealed class LabCube : AbstractColourCube
    {
        #region Fields
        // .......................................................................

        private static readonly Nomen _nomen = (Nomen)(
            "Colour.Models.CIE L*a*b*//Chromatic Luminance, A-B opposition model." +
            Environment.NewLine + Environment.NewLine +
            "A human-centric colour model created by the International Commission on Illumination. " +
            "The L*a*b* space separates the brightness and hue of colours into orthogonal parameters. " +
            "However, unlike in the HSV, HSL, and H*SP spaces, the two non-luminance axes do not encode " +
            "saturation and hue, but rather the amount of mixing between colour opposites. " +
            "The A axis blends from green to red, while the B axis blends from blue to yellow." +
            Environment.NewLine + Environment.NewLine +
            "The L*a*b* space is generally considered to be the ideal space for digital graphics work.");

        /// <summary>
        /// Static, so one icon object serves every instance.
        /// </summary>
        private static readonly IIcon _icon = StandardIcons.ColourModelLab();

        /// <summary>
        /// Low size 64, high size 256, padding 2. Each instance owns its cache, so a Filter change
        /// on one cube never clears another cube's textures.
        /// </summary>
        private readonly LabCubeCache _cache = new LabCubeCache(64, 256, 2);

        // .......................................................................
        #endregion

        #region AbstractColourCube overrides
        // .......................................................................

        ///<inheritdoc/>
        public LabCube(Colour colour) : base(_nomen, ColourToPointStatic(colour), colour)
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
        private static Point4d ColourToPointStatic(Colour colour)
        {
            // Converting first means indices 0, 1 and 2 read L*, a* and b*, whatever space the
            // input colour was in.
            colour = colour.WithSpace(Space.Lab);
            double L = colour[0];
            double a = colour[1];
            double b = colour[2];

            // L in 0..100 and a, b in -100..100 become 0..1. For example, L=50, a=-20, b=40 gives
            // 0.5, 0.4 and 0.7.
            L *= 0.01;
            a = (a + 100) / 200;
            b = (b + 100) / 200;

            // Values beyond the nominal ranges are clamped onto the cube faces, so a=-130 (-0.15)
            // lands on 0.
            L = L.Clip(0, 1);
            a = a.Clip(0, 1);
            b = b.Clip(0, 1);

            // Lightness goes into Y, the coordinate that GetTexture uses as the cache key.
            return new Point4d(a, L, b, colour.Alpha.Clip(0, 1));
        }

        ///<inheritdoc/>
        protected override Point4d ToPoint(Colour colour)
        {
            return ColourToPointStatic(colour);
        }

        ///<inheritdoc/>
        protected override Colour ToColour(Point4d point)
        {
            // Exact inverse of the static mapping: X=0.4 gives a = 0.4*200-100 = -20.
            double L = point.Y.Clip(0, 1) * 100;
            double a = point.X.Clip(0, 1) * 200 - 100;
            double b = point.Z.Clip(0, 1) * 200 - 100;
            return Colour.FromLab(L, a, b, (float)point.W.Clip(0, 1));
        }

        // .......................................................................
        #endregion

        #region ColourBase overrides
        // .......................................................................

        ///<inheritdoc/>
        public override string Format => $"L*a*b*: {Coordinate.Y * 100:0}, {Coordinate.X * 200 - 100:0}, {Coordinate.Z * 200 - 100:0}";

        ///<inheritdoc/>
        public override IIcon Icon => _icon;

        ///<inheritdoc/>
        public override NamedPalette Filter
        {
            get => _cache.Filter;
            set
            {
                // Reference comparison: reassigning the same palette object keeps the cached
                // textures, while a different object clears them even if its contents match.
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
            // Y, X and Z are rescaled back to the L, a and b ranges given by the last two
            // arguments.
            channel1 = new UiNumber(0, (decimal)Coordinate.Y * 100, 0, 100);
            channel2 = new UiNumber(0, (decimal)Coordinate.X * 200 - 100, -100, 100);
            channel3 = new UiNumber(0, (decimal)Coordinate.Z * 200 - 100, -100, 100);
        }

        ///<inheritdoc/>
        public override void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3)
        {
            // Reverses GetChannels, so channel2 = -20 gives a = 80/200 = 0.4. Maths.Clip then
            // keeps all three values inside 0..1.
            double L = (double)channel1.Value / 100;
            double a = ((double)channel2.Value + 100) / 200;
            double b = ((double)channel3.Value + 100) / 200;
            Maths.Clip(0.0, 1.0, ref L, ref a, ref b);

            // The three channels carry no alpha, so alpha is kept from the current coordinate.
            var point = new Point4d(a, L, b, Coordinate.W.Clip(0, 1));
            // Only a changed point reaches AssignCubeState, so writing back unchanged channel
            // values leaves the state as it is.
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
