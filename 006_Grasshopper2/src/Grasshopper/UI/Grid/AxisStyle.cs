using Eto.Drawing;
using Grasshopper.Extensions;
using System;

namespace Grasshopper.UI.Grid
{
    /// <summary>
    /// Represents a style of axis line. An axis differs from standard gridlines in that gridlines
    /// (should!) radiate outwards from the X and Y axes.
    /// </summary>
    public class AxisStyle
    {
        /// <summary>
        /// Thickness is clamped to at least 0.1 so a zero or negative value still yields a drawable
        /// pen; colours and line types are stored unchecked.
        /// </summary>
        public AxisStyle(float thickness, Color negativeColour, Color positiveColour, LineType negativeType, LineType positiveType)
        {
            Thickness = Math.Max(thickness, 0.1f);
            NegativeColour = negativeColour;
            PositiveColour = positiveColour;
            NegativeType = negativeType;
            PositiveType = positiveType;
        }

        /// <summary>
        /// The shared defaults are immutable, so the With* methods return new instances and never
        /// alter these statics.
        /// </summary>
        public static AxisStyle Default { get; } = new AxisStyle(2f,
            new Color(0f, 0f, 0f, 0.3f),
            new Color(0f, 0f, 0f, 0.3f),
            LineType.Solid, LineType.Solid);

        /// <summary>
        /// The negative half uses the same hue darkened by 0.2, so the two sides of the axis stay
        /// distinguishable.
        /// </summary>
        public static AxisStyle DefaultX { get; } = new AxisStyle(2f,
            Colors.Crimson.Darken(0.2f),
            Colors.Crimson,
            LineType.Solid, LineType.Solid);

        public static AxisStyle DefaultY { get; } = new AxisStyle(2f,
            Colors.SeaGreen.Darken(0.2f),
            Colors.SeaGreen,
            LineType.Solid, LineType.Solid);

        public static AxisStyle DefaultTight { get; } = new AxisStyle(1f,
            new Color(0f, 0f, 0f, 0.4f),
            new Color(0f, 0f, 0f, 0.4f),
            LineType.Solid, LineType.Solid);

        /// <summary>
        /// Gets the style thickness expressed in physical units.
        /// </summary>
        public float Thickness { get; }

        /// <summary>
        /// Gets the colour used for negative line parts.
        /// </summary>
        public Color NegativeColour { get; }
        /// <summary>
        /// Gets the colour used for positive line parts.
        /// </summary>
        public Color PositiveColour { get; }
        /// <summary>
        /// Gets the line type for negative line parts.
        /// </summary>
        public LineType NegativeType { get; }
        /// <summary>
        /// Gets the line type for positive line parts.
        /// </summary>
        public LineType PositiveType { get; }

        /// <summary>
        /// Each With* call goes back through the constructor, so the thickness clamp is applied
        /// again.
        /// </summary>
        public AxisStyle WithColour(Color colour) => WithColours(colour, colour);
        public AxisStyle WithColours(Color negative, Color positive) =>
            new AxisStyle(Thickness, negative, positive, NegativeType, PositiveType);

        public AxisStyle WithType(LineType type) => WithTypes(type, type);
        public AxisStyle WithTypes(LineType negative, LineType positive) =>
            new AxisStyle(Thickness, NegativeColour, PositiveColour, negative, positive);

        public AxisStyle WithThickness(float thickness) =>
            new AxisStyle(thickness, NegativeColour, PositiveColour, NegativeType, PositiveType);

        /// <summary>
        /// Creates a pen with which to draw negative axis lines.
        /// </summary>
        public Pen CreateNegativePen()
        {
            // A null pen means the negative part is not drawn; callers must check for null before
            // drawing.
            if (NegativeType == LineType.None) { return null; }

            var pen = new Pen(NegativeColour, Thickness);
            // Solid has no case here and keeps the pen's default continuous stroke; dash patterns
            // are shared with LineStyle.
            switch (NegativeType)
            {
                case LineType.Faint: pen.SetDash(LineStyle.DashFaint); break;
                case LineType.Medium: pen.SetDash(LineStyle.DashMedium); break;
                case LineType.Heavy: pen.SetDash(LineStyle.DashHeavy); break;
            }

            return pen;
        }
        /// <summary>
        /// Creates a pen with which to draw positive axis lines.
        /// </summary>
        public Pen CreatePositivePen()
        {
            // Returns null for LineType.None, just as CreateNegativePen does.
            if (PositiveType == LineType.None) { return null; }

            var pen = new Pen(PositiveColour, Thickness);
            switch (PositiveType)
            {
                case LineType.Faint: pen.SetDash(LineStyle.DashFaint); break;
                case LineType.Medium: pen.SetDash(LineStyle.DashMedium); break;
                case LineType.Heavy: pen.SetDash(LineStyle.DashHeavy); break;
            }

            return pen;
        }
    }
}
