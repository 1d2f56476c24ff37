using Eto.Drawing;
using Grasshopper.Types.Numeric;
using System;

namespace Grasshopper.UI.Grid
{
    /// <summary>
    /// Represents a style of markers intended for use with gridlines.
    /// </summary>
    public class MarkStyle
    {
        public static MarkStyle Default { get; } = new MarkStyle(
            MarkerPosition.Adjacent,
            NumberFormat.Honest,
            new Color(0f, 0f, 0f, 0.5f),
            5f, true);

        /// <summary>
        /// Format may not be null. Spacing has a floor of 1 matte unit and no upper limit.
        /// </summary>
        public MarkStyle(MarkerPosition position, NumberFormat format, Color colour, float spacing, bool interrupt)
        {
            Format = format ?? throw new ArgumentNullException(nameof(format));
            Position = position;
            Colour = colour;
            Spacing = Math.Max(1f, spacing);
            Interrupt = interrupt;
        }

        /// <summary>
        /// Gets the style on-screen position of the markers.
        /// </summary>
        public MarkerPosition Position { get; }
        /// <summary>
        /// Gets the spacing of the markers expressed in matte units.
        /// </summary>
        public float Spacing { get; }
        /// <summary>
        /// Gets a value indicating whether markers should be interrupted by gridlines, or
        /// whether they should remain oriented in a particular direction when gridlines overlap
        /// the position of the markers.
        /// </summary>
        public bool Interrupt { get; }

        /// <summary>
        /// Gets the format with which to convert the markers into text.
        /// </summary>
        public NumberFormat Format { get; }
        /// <summary>
        /// Gets the colour in which to draw the markers.
        /// </summary>
        public Color Colour { get; }

        /// <summary>
        /// A null argument keeps the current value. Because null means "unchanged", this method can
        /// never clear the format.
        /// </summary>
        public MarkStyle Modify(
            MarkerPosition? position = null,
            NumberFormat format = null,
            Color? colour = null,
            float? spacing = null,
            bool? interrupt = null)
        {
            if (position == null) { position = Position; }
            if (format == null) { format = Format; }
            if (colour == null) { colour = Colour; }
            if (spacing == null) { spacing = Spacing; }
            if (interrupt == null) { interrupt = Interrupt; }

            // This goes back through the constructor, so the spacing floor is applied again.
            return new MarkStyle(position.Value, format, colour.Value, spacing.Value, interrupt.Value);
        }
    }
}
