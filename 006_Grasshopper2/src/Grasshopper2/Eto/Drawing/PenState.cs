/*
 * Holds a pen's colour, width and optional dash pattern as a value, and turns it into a new Eto
 * Pen whenever ToPen is called. ToPen calls SetDash only when a dash array was kept.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Eto.Drawing
{
    public struct PenState
    {
        public PenState(Color colour, float width)
        {
            Colour = colour;
            Width = width;
            Dashes = null;
        }

        public PenState(Color colour, float width, params float[] dashes)
        {
            Colour = colour;
            Width = width;
            // A null or empty dash array is stored as null, so ToPen draws it as a solid line.
            if (dashes.IsNullOrEmpty())
            {
                Dashes = null;
            }
            else
            {
                Dashes = dashes;
            }
        }

        public Color Colour { get; set; }

        public float Width { get; set; }

        public float[] Dashes { get; set; }

        public Pen ToPen()
        {
            var result = new Pen(Colour, Width);
            if (Dashes != null)
            {
                result.SetDash(Dashes);
            }

            return result;
        }
    }
}
