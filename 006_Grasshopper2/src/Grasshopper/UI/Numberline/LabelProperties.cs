/*
 * Immutable label style made of a text size and a colour. WithColour and WithSize each return a
 * new value and leave the original unchanged.
 */
using Eto.Drawing;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Numberline
{
    public struct LabelProperties
    {
        /// <summary>
        /// Short labels default to size 8 in black passed through WithA(0.6f). Long labels default
        /// to size 10 in plain black.
        /// </summary>
        public static LabelProperties DefaultShort => new LabelProperties(8f, Eto.Drawing.Colors.Black.WithA(0.6f));
        public static LabelProperties DefaultLong => new LabelProperties(10f, Eto.Drawing.Colors.Black);

        public LabelProperties(float size, Color colour)
        {
            Size = size;
            Colour = colour;
        }
        public LabelProperties WithColour(Color colour) => new LabelProperties(Size, colour);
        public LabelProperties WithSize(float size) => new LabelProperties(size, Colour);

        public float Size { get; }
        public Color Colour { get; }
    }
}
