/*
 * Measures the text once, at construction, and fixes its top-left drawing point and a padded box
 * from an anchor aligned separately on each axis; nothing changes afterwards.
 */
using Eto.Drawing;
using System;

namespace Grasshopper.UI.Grid
{
    public class Label
    {
        public Label(Font font, Color colour, string text, PointF position, LabelAlignment horizontal, LabelAlignment vertical, SizeF padding, LabelFreedom freedom)
        {
            Font = font ?? throw new ArgumentNullException(nameof(font));
            Text = text ?? throw new ArgumentNullException(nameof(text));
            Colour = colour;
            Freedom = freedom;

            var size = font.MeasureString(text);
            var x = AlignmentOffset(position.X, size.Width, horizontal);
            var y = AlignmentOffset(position.Y, size.Height, vertical);
            var pt = new PointF(x, y);

            Point = pt;

            // The box starts at the aligned point with the measured size and is then inflated by
            // the padding, so it can be larger than the drawn text.
            var box = new RectangleF(pt, size);
            box.Inflate(padding);
            Box = box;
        }

        /// <summary>
        /// Gives the near edge of the text on one axis; with anchor 100 and size 40, Near, Centre
        /// and Far give 100, 80 and 60, and any other value throws.
        /// </summary>
        private static float AlignmentOffset(float anchor, float size, LabelAlignment alignment)
        {
            switch (alignment)
            {
                case LabelAlignment.Near: return anchor;
                case LabelAlignment.Centre: return anchor - 0.5f * size;
                case LabelAlignment.Far: return anchor - size;
                default:
                    throw new ArgumentOutOfRangeException(
                        string.Format("Unrecognized label alignment '{0}'", alignment));
            }
        }

        public Font Font { get; }
        public string Text { get; }

        public Color Colour { get; }
        public PointF Point { get; }
        public RectangleF Box { get; }

        public LabelFreedom Freedom { get; }
    }
}
