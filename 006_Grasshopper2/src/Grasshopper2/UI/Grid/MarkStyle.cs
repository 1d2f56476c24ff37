#region Header

using System;

using Eto.Drawing;

using Grasshopper2.Types.Numeric;

#endregion

namespace Grasshopper2.UI.Grid
{
    /// <summary>
    /// Describes how value labels are placed, formatted and coloured along the axes.
    /// </summary>
    public class MarkStyle
    {
        public MarkStyle(MarkerPosition position, NumberFormat format, Color colour, float spacing, bool interrupt)
        {
            // Format must not be null; position, colour and spacing have no such requirement.
            Format = format ?? throw new ArgumentNullException(nameof (format));
            Position = position;
            Colour = colour;

            // Spacing is floored at one pixel, because it becomes the label padding and the label
            // fade distances in OrthoGrid.
            Spacing = Math.Max(1.0f, spacing);
            Interrupt = interrupt;
        }

        /// <summary>
        /// Get the position at which the marker is to be drawn.
        /// </summary>
        public MarkerPosition Position { get; }
        /// <summary>
        /// Get the spacing between markers.
        /// </summary>
        public float Spacing { get; }
        /// <summary>
        /// Get a value indicating whether markers interrupt lines at crossing points or don't.
        /// </summary>
        public bool Interrupt { get; }
        /// <summary>
        /// Get the number format to be used to print values.
        /// </summary>
        public NumberFormat Format { get; }
        /// <summary>
        /// Get the text rendering colour.
        /// </summary>
        public Color Colour { get; }

        /// <summary>
        /// Get a modified copy of this mark style.
        /// </summary>
        public MarkStyle Modify
        (MarkerPosition? position = null, NumberFormat format = null, Color? colour = null,
         float? spacing = null, bool? interrupt = null) =>
            new MarkStyle
            (position ?? Position, format ?? Format, colour ?? Colour, spacing ?? Spacing, interrupt ?? Interrupt);

        /// <summary>
        /// Get a default mark style. That has semi-transparent label colours and a spacing of 5 pixels.
        /// </summary>
        public static MarkStyle Default { get; } = new MarkStyle
        (MarkerPosition.Adjacent, NumberFormat.Honest, new Color(0, 0, 0, 0.5f), 5.0f, true);
    }
}
