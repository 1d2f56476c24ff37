using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using GrasshopperIO;
using GH = Grasshopper;

namespace Grasshopper.Preview
{
    /// <summary>
    /// Specifies the appearance of planes.
    /// </summary>
    [IoId("00000000-B40D-4160-91DE-F8FBA69728D3")]
    public sealed class PlaneSemblance : IStorable
    {
        #region IO

        /// <summary>
        /// Initialises a plane semblance.
        /// </summary>
        public PlaneSemblance(Color? colourX, Color? colourY, Color? colourL,
            float? strokeAxis, float? strokeLine) : this(
                colourX.HasValue ? colourX.Value : Defaults.UnsetColour,
                colourY.HasValue ? colourY.Value : Defaults.UnsetColour,
                colourX.HasValue && colourY.HasValue,
                colourL.HasValue ? colourL.Value : Defaults.UnsetColour,
                colourL.HasValue,
                strokeAxis.HasValue ? strokeAxis.Value : Defaults.UnsetNumber,
                strokeAxis.HasValue,
                strokeLine.HasValue ? strokeLine.Value : Defaults.UnsetNumber,
                strokeLine.HasValue)
        {
        }

        /// <summary>
        /// Initialises a plane semblance.
        /// </summary>
        public PlaneSemblance(Color colourX, Color colourY, bool useAxisColour,
            Color colourL, bool useLineColour, float axisStroke,
            bool useAxisStroke, float lineStroke, bool useLineStroke)
        {
            AxisStroke = axisStroke;
            LineStroke = lineStroke;
            ColourX = colourX;
            ColourY = colourY;
            ColourL = colourL;
            UseAxisStroke = useAxisStroke && Defaults.IsSet(axisStroke);
            UseLineStroke = useLineStroke && Defaults.IsSet(lineStroke);
            // The X and Y colours share one flag, which is true only when both are set.
            UseAxisColour = useAxisColour && Defaults.IsSet(colourX) && Defaults.IsSet(colourY);
            UseLineColour = useLineColour && Defaults.IsSet(colourL);
        }

        /// <summary>
        /// Reads a plane semblance from an archive.
        /// </summary>
        public PlaneSemblance(IReader reader)
        {
            AxisStroke = reader.Number32("AxisStroke");
            LineStroke = reader.Number32("LineStroke");
            ColourX = reader.EtoColor("ColourX");
            ColourY = reader.EtoColor("ColourY");
            ColourL = reader.EtoColor("ColourL");
            UseAxisStroke = reader.Boolean("UseAxisStroke");
            UseLineStroke = reader.Boolean("UseLineStroke");
            UseAxisColour = reader.Boolean("UseAxisColour");
            UseLineColour = reader.Boolean("UseLineColour");
        }

        /// <summary>
        /// Writes a plane semblance to an archive.
        /// </summary>
        public void Store(IWriter writer)
        {
            writer.Number32("AxisStroke", AxisStroke);
            writer.Number32("LineStroke", LineStroke);
            writer.EtoColor("ColourX", ColourX);
            writer.EtoColor("ColourY", ColourY);
            writer.EtoColor("ColourL", ColourL);
            writer.Boolean("UseAxisStroke", UseAxisStroke);
            writer.Boolean("UseLineStroke", UseLineStroke);
            writer.Boolean("UseAxisColour", UseAxisColour);
            writer.Boolean("UseLineColour", UseLineColour);
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the axis stroke.
        /// </summary>
        public float AxisStroke { get; }

        /// <summary>
        /// Gets the line stroke.
        /// </summary>
        public float LineStroke { get; }

        /// <summary>
        /// Gets whether or not a axis stroke is specified.
        /// </summary>
        public bool UseAxisStroke { get; }

        /// <summary>
        /// Gets whether or not a line stroke is specified.
        /// </summary>
        public bool UseLineStroke { get; }

        /// <summary>
        /// Gets the colour of the X axis.
        /// </summary>
        public Color ColourX { get; }

        /// <summary>
        /// Gets the colour of the Y axis.
        /// </summary>
        public Color ColourY { get; }

        /// <summary>
        /// Gets the colour of the lines.
        /// </summary>
        public Color ColourL { get; }

        /// <summary>
        /// Gets wether or not a axis colour is specified.
        /// </summary>
        public bool UseAxisColour { get; }

        /// <summary>
        /// Gets wether or not a line colour is specified.
        /// </summary>
        public bool UseLineColour { get; }

        #endregion

        /// <summary>
        /// Gets a new copy of this semblance with a specified axis stroke.
        /// </summary>
        public PlaneSemblance WithAxisStroke(float stroke)
        {
            return new PlaneSemblance(ColourX, ColourY, UseAxisColour, ColourL,
                UseLineColour, stroke, true, LineStroke, UseLineStroke);
        }

        /// <summary>
        /// Gets a new copy of this semblance with a specified line stroke.
        /// </summary>
        public PlaneSemblance WithLineStroke(float stroke)
        {
            return new PlaneSemblance(ColourX, ColourY, UseAxisColour, ColourL,
                UseLineColour, AxisStroke, UseAxisStroke, stroke, true);
        }

        /// <summary>
        /// Gets a new copy of this semblance with specified axis colours.
        /// </summary>
        public PlaneSemblance WithAxisColours(Color colourX, Color colourY)
        {
            return new PlaneSemblance(colourX, colourY, true, ColourL, UseLineColour,
                AxisStroke, UseAxisStroke, LineStroke, UseLineStroke);
        }

        /// <summary>
        /// Gets a new copy of this semblance with a specified line colour.
        /// </summary>
        public PlaneSemblance WithLineColours(Color colourL)
        {
            return new PlaneSemblance(ColourX, ColourY, UseAxisColour, colourL, true,
                AxisStroke, UseAxisStroke, LineStroke, UseLineStroke);
        }

        /// <summary>
        /// Gets a new copy of this appearance with a specified colour.
        /// </summary>
        public PlaneSemblance WithColour(Color colour)
        {
            // This replaces all three colours but keeps the existing flags, so it changes only
            // colours that were already specified.
            return new PlaneSemblance(colour, colour, UseAxisColour, colour, UseLineColour,
                AxisStroke, UseAxisStroke, LineStroke, UseLineStroke);
        }

        /// <summary>
        /// Gets a new copy of this semblance without an axis stroke.
        /// </summary>
        public PlaneSemblance WithoutAxisStroke()
        {
            return new PlaneSemblance(ColourX, ColourY, UseAxisColour, ColourL,
                UseLineColour, AxisStroke, false, LineStroke, UseLineStroke);
        }

        /// <summary>
        /// Gets a new copy of this semblance without a line stroke.
        /// </summary>
        public PlaneSemblance WithoutLineStroke()
        {
            return new PlaneSemblance(ColourX, ColourY, UseAxisColour, ColourL,
                UseLineColour, AxisStroke, UseAxisStroke, LineStroke, false);
        }

        /// <summary>
        /// Gets a new copy of this semblance without axis colours.
        /// </summary>
        public PlaneSemblance WithoutAxisColours()
        {
            return new PlaneSemblance(ColourX, ColourY, false, ColourL, UseLineColour,
                AxisStroke, UseAxisStroke, LineStroke, UseLineStroke);
        }

        /// <summary>
        /// Gets a new copy of this semblance without line colours.
        /// </summary>
        public PlaneSemblance WithoutLineColours()
        {
            return new PlaneSemblance(ColourX, ColourY, UseAxisColour, ColourL, false,
                AxisStroke, UseAxisStroke, LineStroke, UseLineStroke);
        }

        internal static PlaneSemblance ResolveSoft(PlaneSemblance basis, CurveSemblance fallback)
        {
            return Resolve(basis, fallback, true);
        }
        internal static PlaneSemblance ResolveHard(PlaneSemblance basis, CurveSemblance fallback)
        {
            return Resolve(basis, fallback, false);
        }
        internal static PlaneSemblance Resolve(PlaneSemblance basis,
            CurveSemblance fallback, bool soft)
        {
            // A missing basis starts from the standard planes, whose specified settings are kept
            // or overridden as the flags and mode dictate.
            if (basis == null)
                basis = Defaults.StandardPlanes;
            if (fallback == null)
                throw new ArgumentNullException(nameof(fallback));

            var colourX = basis.ColourX;
            var colourY = basis.ColourY;
            var colourL = basis.ColourL;
            var axisStroke = basis.AxisStroke;
            var lineStroke = basis.LineStroke;

            var useAxisColour = basis.UseAxisColour;
            // The Y colour gets its own flag copy so it can be resolved independently, but only
            // the X result is passed on. The rebuilt axis flag then requires both colours to be
            // set.
            var useColourY = useAxisColour;
            var useLineColour = basis.UseLineColour;
            var useAxisStroke = basis.UseAxisStroke;
            var useLineStroke = basis.UseLineStroke;

            // Every colour comes from the single curve colour and both strokes from the curve
            // stroke.
            Defaults.Resolve(ref colourX, ref useAxisColour, fallback.Colour, fallback.UseColour, soft);
            Defaults.Resolve(ref colourY, ref useColourY, fallback.Colour, fallback.UseColour, soft);
            Defaults.Resolve(ref colourL, ref useLineColour, fallback.Colour, fallback.UseColour, soft);
            Defaults.Resolve(ref axisStroke, ref useAxisStroke, fallback.Stroke, fallback.UseStroke, soft);
            Defaults.Resolve(ref lineStroke, ref useLineStroke, fallback.Stroke, fallback.UseStroke, soft);

            return new PlaneSemblance(colourX, colourY, useAxisColour, colourL, useLineColour,
                axisStroke, useAxisStroke, lineStroke, useLineStroke);
        }
        internal static PlaneSemblance ResolveSoft(PlaneSemblance basis, PlaneSemblance fallback)
        {
            return Resolve(basis, fallback, true);
        }
        internal static PlaneSemblance ResolveHard(PlaneSemblance basis, PlaneSemblance fallback)
        {
            return Resolve(basis, fallback, false);
        }
        internal static PlaneSemblance Resolve(PlaneSemblance basis,
            PlaneSemblance fallback, bool soft)
        {
            // Here the fallback is checked first, so a null fallback throws even when the basis is
            // null, unlike the face version.
            if (fallback == null)
                throw new ArgumentNullException(nameof(fallback));
            if (basis == null)
                return fallback;

            var colourX = basis.ColourX;
            var colourY = basis.ColourY;
            var colourL = basis.ColourL;
            var axisStroke = basis.AxisStroke;
            var lineStroke = basis.LineStroke;

            var useAxisColour = basis.UseAxisColour;
            var useColourY = useAxisColour;
            var useLineColour = basis.UseLineColour;
            var useAxisStroke = basis.UseAxisStroke;
            var useLineStroke = basis.UseLineStroke;

            Defaults.Resolve(ref colourX, ref useAxisColour, fallback.ColourX, fallback.UseAxisColour,
                soft);
            Defaults.Resolve(ref colourY, ref useColourY, fallback.ColourY, fallback.UseAxisColour,
                soft);
            Defaults.Resolve(ref colourL, ref useLineColour, fallback.ColourL, fallback.UseLineColour,
                soft);
            Defaults.Resolve(ref axisStroke, ref useAxisStroke, fallback.AxisStroke,
                fallback.UseAxisStroke, soft);
            Defaults.Resolve(ref lineStroke, ref useLineStroke, fallback.LineStroke,
                fallback.UseLineStroke, soft);

            return new PlaneSemblance(colourX, colourY, useAxisColour, colourL, useLineColour,
                axisStroke, useAxisStroke, lineStroke, useLineStroke);
        }
    }
}
