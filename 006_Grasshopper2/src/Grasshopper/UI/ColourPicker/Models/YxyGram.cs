/*
 * Presents the CIE xyY chromaticity diagram as a colour space. Coordinate holds chromaticity x in
 * X, y in Y, luminance (0–100) in Z and alpha in W, and Colour is kept alongside it. Changes come
 * from SetColour, from a drag that starts on the pivot, or from the three channel fields, and each
 * path updates Coordinate and Colour together. Draw rebuilds the diagram geometry when the bounds
 * change and layers grid, shadow, a luminance-keyed texture, gamut, loci and pivot as
 * ColourModelVisuals asks. It also records the pivot position and Zoom that the mouse handler uses
 * for hit-testing.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Imaging;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Icon;
using Rhino.Geometry;

namespace Grasshopper.UI.ColourPicker.Models
{
    /// <summary>
    /// Represents the xyY colour-space.
    /// </summary>
    public sealed class YxyGram : IColourSpace
    {
        #region Constructor

        /// <summary>
        /// Instantiates a new Yxy colour space object.
        /// </summary>
        /// <param name="colour">Colour used to initialise the xyY location.</param>
        public YxyGram(Colour colour)
          : this(ToPoint(colour))
        {
            // The colour derived from the clipped point is replaced by the one passed in, so the
            // caller's exact colour is kept while the coordinate is clipped.
            Colour = colour;
        }

        /// <summary>
        /// Instantiates a new Yxy colour space object.
        /// </summary>
        /// <param name="point">Point in the Yxy x,y space.</param>
        public YxyGram(Point4d point)
        {
            // x and y are limited to [0,1], luminance to [0,100] and alpha to [0,1], whereas the
            // mouse and channel paths use x ≤ 0.8 and y ≤ 0.9.
            point.X = point.X.Clip(0.0, 1.0);
            point.Y = point.Y.Clip(0.0, 1.0);
            point.Z = point.Z.Clip(0.0, 100.0);
            point.W = point.W.Clip(0.0, 1.0);

            Colour colour = ToColour(point);

            Coordinate = point;
            Colour = colour;
        }

        #endregion Constructor

        #region Caching

        /// <summary>
        /// Textures are 64 and 256 pixels square with no padding, and Draw keys them by
        /// whole-number luminance.
        /// </summary>
        private readonly YxyDiagramCache _cache = new YxyDiagramCache(64, 256, 0);

        #endregion Caching

        #region Drawing Lookups

        /// <summary>
        /// The geometry starts with a 250-unit square frame, and Draw replaces it whenever the
        /// bounds differ from its Frame.
        /// </summary>
        private YxyDiagramGeometry _geometry = new YxyDiagramGeometry(new RectangleF(0f, 0f, 250f, 250f));

        #endregion Drawing Lookups

        #region Constants

        private static readonly Nomen _nomen = (Nomen)(
          "Colour.Models.CIE Chromaticity//Chromatic x, y and Luminance(Y) spectral model." + Environment.NewLine +
          Environment.NewLine +
          "The CIE Yxy colour model, also sometimes called the \"Chromaticity Diagram\" is one of the important models to come out of the the late 1920's Wright and Guild experiments on human colour vision. It provides a device-indepedent link between the physics of chromatically pure colours and the colour receptors in the average human eye." + Environment.NewLine +
          Environment.NewLine +
          "Because of this solid grounding, the Yxy model often serves as the basis for the formulation of colour standards, such as traffic lights or warning symbols." + Environment.NewLine +
          Environment.NewLine +
          "The shaded triangle in the middle of the space represents the sRGB gamut, meaning any Yxy coordinate outside of this triangle cannot be represented correctly on most digital screens.");
        private static readonly IIcon _icon = StandardIcons.ColourModelYxy();

        #endregion Constants

        #region Properties

        /// <summary>
        /// Gets a string result that computationally describes the colour space and its main parameter(s).
        /// </summary>
        public string Format => $"xyY: ({Coordinate.X:0.00}, {Coordinate.Y:0.00}) {Coordinate.Z:0}%";

        /// <summary>
        /// Gets the nomen associated with this colour space.
        /// </summary>
        public Nomen Nomen => _nomen;

        /// <summary>
        /// Gets the icon representing this colour space.
        /// </summary>

        public IIcon Icon => _icon;

        /// <summary>
        /// Gets the actual colour value this space represents.
        /// </summary>
        public Colour Colour { get; private set; }

        /// <summary>
        /// Gets the unique coordinate of this colour space.
        /// </summary>
        public Point4d Coordinate { get; private set; }

        /// <summary>
        /// Gets the pivot point in diagram coordinates.
        /// </summary>
        public PointF Pivot { get; private set; }

        /// <summary>
        /// Gets the pivot point limited to the spectral locus, in diagram coordinates.
        /// </summary>
        public PointF ProjectedPivot { get; private set; }

        /// <summary>
        /// Gets the zoom factor for the current view.
        /// </summary>
        public float Zoom { get; private set; }

        /// <summary>
        /// Attempts to update the colour coordinate from a colour instance.
        /// </summary>
        /// <param name="colour">Colour instance.</param>
        public void SetColour(Colour colour)
        {
            // Neither the coordinate nor the colour is clipped here, unlike in the constructors.
            Coordinate = ToPoint(colour);
            Colour = colour;
        }

        static Point4d ToPoint(Colour colour)
        {
            // Colour stores Y first, then x and y, and the point reorders them to (x, y, Y).
            colour = colour.WithSpace(Space.Yxy);
            double x = colour[1];
            double y = colour[2];
            double Y = colour[0];
            float alpha = colour.Alpha;

            return new Point4d(x, y, Y, alpha);
        }
        static Colour ToColour(Point4d point)
        {
            double x = point.X;
            double y = point.Y;
            double Y = point.Z;
            float alpha = (float)point.W;

            // FromYxy takes luminance first, the reverse of the point's layout.
            return Colour.FromYxy(Y, x, y, alpha);
        }

        #endregion Properties

        #region Events & Animation

        object IColourSpace.RespondToMouseDown(PointF mouse, MouseButtons buttons)
        {
            // Pivot and Zoom are the values recorded by the last Draw.
            float distance = Pivot.Distance(mouse);
            // A press hits when it is within 8 units of the pivot or when the distance times Zoom
            // is at most 8, so the radius is the larger of 8 and 8/Zoom. At Zoom 0.5, a press 12
            // units away still hits.
            if ((distance > 8f) && (distance * Zoom > 8f))
            {
                return null;
            }

            // The record keeps the press point and the coordinate at that moment, and it comes
            // back as mouseRecord during the drag.
            MouseRecord record = new MouseRecord
            {
                Down = mouse,
                Coordinate = Coordinate
            };
            return record;
        }

        void IColourSpace.RespondToMouseMove(object mouseRecord, PointF mouse, MouseButtons buttons, Keys keys)
        {
            if (mouseRecord is MouseRecord record)
            {
                // Offsets are measured from the press point, not from the previous move. A full
                // grid width moves x by 0.8 and a full height moves y by 0.9, matching their
                // ranges; for example, 50 units right on a 250-wide grid adds 0.16 to x.
                double du = 0.8 * (mouse.X - record.Down.X) / _geometry.Grid.Width;
                double dv = 0.9 * (mouse.Y - record.Down.Y) / _geometry.Grid.Height;

                // Only Shift on its own locks the drag to whichever axis moved further.
                if (keys == Keys.Shift)
                {
                    if (Math.Abs(du) > Math.Abs(dv))
                    {
                        dv = 0.0;
                    }
                    else
                    {
                        du = 0.0;
                    }
                }

                Point4d coordinate = record.Coordinate;
                coordinate.X = (coordinate.X + du).Clip(0.0, 0.8);
                // Screen y grows downward while chromaticity y grows upward, hence the
                // subtraction.
                coordinate.Y = (coordinate.Y - dv).Clip(0.0, 0.9);

                // Luminance and alpha keep their values from the press.
                if (coordinate != Coordinate)
                {
                    Coordinate = coordinate;
                    Colour = ToColour(coordinate);
                }
            }
        }

        void IColourSpace.RespondToMouseUp(object motionData, PointF mouse, MouseButtons buttons, Keys keys)
        {
        }
        #endregion Events & Animation

        #region Commands

        void IColourSpace.GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3)
        {
            // x and y have three decimals and luminance is a whole number.
            channel1 = new UiNumber(3, (decimal)Coordinate.X, decimal.Zero, 0.8m);
            channel2 = new UiNumber(3, (decimal)Coordinate.Y, decimal.Zero, 0.9m);
            channel3 = new UiNumber(0, (decimal)Coordinate.Z, decimal.Zero, 100m);
        }

        void IColourSpace.SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3)
        {
            double x = (double)channel1.Value;
            double y = (double)channel2.Value;
            double Y = (double)channel3.Value;

            // At zero luminance the entered x and y are ignored and the current chromaticity is
            // kept, so typing Y = 0 with x = 0.5 leaves x as it was.
            if (Y <= 0.0)
            {
                x = Coordinate.X;
                y = Coordinate.Y;
            }

            x = x.Clip(0.0, 0.8);
            y = y.Clip(0.0, 0.9);
            Y = Y.Clip(0.0, 100.0);

            // Unlike the mouse path, this assigns even when nothing changed, and alpha is carried
            // over.
            Coordinate = new Point4d(x, y, Y, Coordinate.W);
            Colour = ToColour(Coordinate);
        }

        #endregion Commands

        #region Texturing

        public NamedPalette Filter
        {
            get => _cache.Filter;
            set
            {
                // Palettes are compared by reference, so reassigning the same instance keeps
                // cached textures.
                if (!ReferenceEquals(_cache.Filter, value))
                {
                    _cache.Filter = value;
                    _cache.Clear();
                }
            }
        }

        #endregion Texturing

        #region Rendering

        public void Draw(Context context, RectangleF bounds, ColourModelVisuals visuals)
        { if (context is null) { throw new ArgumentNullException(nameof(context)); }

            if (visuals is null) { throw new ArgumentNullException(nameof(visuals)); }

            Zoom = context.Zoom;

            // The font size is 3 times Maths.SmoothStep of Zoom between 1.1 and 3.0. A size of 0.1
            // or less leaves font null, which skips the spectral loci labels and passes null to
            // the Planckian locus and gamut boundary calls.
            float fontsize = 3f * (float)Maths.SmoothStep(Zoom, 1.1, 3.0);
            Font font = null;
            if (fontsize > 0.1f)
            {
                font = Fonts.Sans(fontsize);
            }

            // Geometry is rebuilt only when the bounds change, so repeated draws at one size reuse
            // it.
            if (_geometry.Frame != bounds)
            {
                _geometry = new YxyDiagramGeometry(bounds);
            }

            // Layers are drawn in this order, each over the previous one: grid, shadow, texture,
            // gamut, spectral locus, Planckian locus, pivot.
            if (visuals.PrimaryGrid)
            {
                Pen primaryGridPen = new Pen(new Color(0f, 0f, 0f, 0.65f), 1f);
                Pen secondaryGridPen = new Pen(new Color(0f, 0f, 0f, 0.25f), 1f);
                Pen tertiaryGridPen = new Pen(new Color(0f, 0f, 0f, 0.1f), 1f);

                _geometry.DrawGrid(context, primaryGridPen, secondaryGridPen, tertiaryGridPen);
                primaryGridPen.Dispose();
                secondaryGridPen.Dispose();
                tertiaryGridPen.Dispose();

                _geometry.DrawGridLabels(context, Fonts.Sans(8f), new Color(0f, 0f, 0f, 0.65f));
            }

            if (visuals.DirectIllumination) { _geometry.DrawPurpleShadow(context, 0.08f); }

            if (visuals.Texture)
            {
                // Luminance is truncated to an integer key, so 42.7 and 42.2 share a texture and
                // the 0–100 range yields at most 101 keys.
                IMultiResolutionTexture textureSet = _cache[(int)Coordinate.Z, TextureCacheAccess.QuickNowPrettyLater];
                _geometry.DrawDiagramFill(context, textureSet.Texture);
                // A texture below Pretty quality raises RedrawRequired so the caller knows to draw
                // again.
                if (textureSet.Quality != MultiResolutionQuality.Pretty) { visuals.RedrawRequired = true; }
            }

            if (visuals.Gamut)
            {
                _geometry.DrawGamutExcession(context, 0.1f);
                using (Pen gamutPen = new Pen(new Color(0f, 0f, 0f, 0.3f), 1f)
                { LineJoin = PenLineJoin.Round })
                {
                    _geometry.DrawGamutBoundary(context, gamutPen, new Color(0f, 0f, 0f, 0.3f), font);
                }
            }

            if (visuals.PrimaryEdges)
            {
                _geometry.DrawSpectralLocus(context, 2f, visuals.PrimaryEdgeColour);
                if (font is object)
                {
                    _geometry.DrawSpectralLoci(context, font, new Color(0f, 0f, 0f, 0.3f));
                }
            }

            if (visuals.SecondaryEdges)
            {
                _geometry.DrawPlanckianLocus(context, font, 0.5f, new Color(0f, 0f, 0f, 0.05f), new Color(0f, 0f, 0f, 0.15f));
            }

            if (visuals.Pivot)
            {
                RectangleF unitFrame = _geometry.YxyUnit;
                float px = (float)Coordinate.X;
                float py = (float)Coordinate.Y;
                YxyDiagramGeometry.LimitChromaticityToSpectrum(px, py, out float cx, out float cy);
                // Diagram y is flipped (1 − y) because screen y grows downward.
                Pivot = unitFrame.PointAt(px, 1.0f - py);
                ProjectedPivot = unitFrame.PointAt(cx, 1.0f - cy);

                // When the limited chromaticity differs from the pivot, it is marked with a dot
                // and joined to the pivot by a line.
                if (Pivot != ProjectedPivot)
                {
                    context.Graphics.FillCircle(Colors.Black, new CircleF(ProjectedPivot, 3.0f));
                    context.Graphics.DrawLine(Colors.Black, ProjectedPivot, Pivot);
                }

                Color pivotFillColour = Colour.ToEto().ToUiColour(adaptive: true);
                context.Graphics.DrawColourPivot(pivotFillColour, Pivot, 8.0f);
            }
        }
        #endregion Rendering

        /// <summary>
        /// Holds the drag state that RespondToMouseDown returns and RespondToMouseMove receives as
        /// an object.
        /// </summary>
        private class MouseRecord
        {
            public PointF Down { get; set; }
            public Point4d Coordinate { get; set; }
        }

    }
}
