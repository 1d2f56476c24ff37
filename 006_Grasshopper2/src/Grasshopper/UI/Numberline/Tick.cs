/*
 * Immutable record of one drawn tick: its value, its label text, font, colour and box, and its
 * tick box and colour.
 */
using Eto.Drawing;

namespace Grasshopper.UI.Numberline
{
    public sealed class Tick
    {
        internal Tick(decimal value, RectangleF labelBox, string labelText, Color labelColour, Font labelFont, RectangleF tickBox, Color tickColour)
        {
            Value = value;
            LabelBox = labelBox; LabelFont = labelFont; LabelText = labelText; LabelColour = labelColour;
            TickBox = tickBox; TickColour = tickColour;
            // A tick box with exactly equal width and height is flagged circular, so 4 by 4
            // qualifies but 4 by 4.001 does not.
            CircularTick = tickBox.Width.Equals(tickBox.Height);
        }
        public decimal Value { get; }
        public Font LabelFont { get; }
        public string LabelText { get; }
        public Color LabelColour { get; }
        public RectangleF LabelBox { get; }
        public RectangleF TickBox { get; }
        public Color TickColour { get; }
        public bool CircularTick { get; }
    }
}
