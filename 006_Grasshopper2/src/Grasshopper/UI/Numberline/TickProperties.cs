/*
 * Immutable tick style of length, thickness and colour. WithColour returns a copy with only the
 * colour replaced.
 */
using Eto.Drawing;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Numberline
{
    public struct TickProperties
    {
        /// <summary>
        /// Short ticks default to length 4 in black passed through WithA(0.6f), long ticks to
        /// length 8 in black, both with thickness 1.
        /// </summary>
        public static TickProperties DefaultShort => new TickProperties(4, 1, Eto.Drawing.Colors.Black.WithA(0.6f));
        public static TickProperties DefaultLong => new TickProperties(8, 1, Eto.Drawing.Colors.Black);

        public TickProperties(float length, float thickness, Color colour)
        {
            Colour = colour;
            Length = length;
            Thickness = thickness;
        }
        public TickProperties WithColour(Color colour) => new TickProperties(
            Length, Thickness, colour);

        public float Length { get; }
        public float Thickness { get; }
        public Color Colour { get; }
    }
}
