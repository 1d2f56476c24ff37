/*
 * Places a string inside a frame by measuring it once with its font and storing its draw offset
 * from the frame's top-left corner. The Left, Right and Centre factories compute that offset,
 * Rebase moves the frame to a new location without remeasuring, and Draw adds the offset back onto
 * the frame corner.
 */
using Eto.Drawing;

namespace Grasshopper2.Eto.Drawing
{
    public class PinnedText
    {
        #region Static methods

        public static PinnedText Left(string text, Font font, RectangleF frame, float offset)
        {
            SizeF size = font.MeasureString(text);
            float dx = offset;
            // Text is centred vertically in every mode: a 20-high frame with 12-high text gives dy
            // = 4.
            float dy = 0.5f * (frame.Height - size.Height);
            return new PinnedText(text, font, frame, dx, dy);
        }

        public static PinnedText Right(string text, Font font, RectangleF frame, float offset)
        {
            SizeF size = font.MeasureString(text);
            // The offset is measured inward from the right edge: a frame width of 100, a text
            // width of 30 and an offset of 5 give dx = 65.
            float dx = 1.0f * (frame.Width - size.Width) - offset;
            float dy = 0.5f * (frame.Height - size.Height);
            return new PinnedText(text, font, frame, dx, dy);
        }

        public static PinnedText Centre(string text, Font font, RectangleF frame, float offset)
        {
            SizeF size = font.MeasureString(text);
            // The offset is added here, so a positive value moves the text right of centre. Text
            // wider than the frame gives a negative dx and spills past both sides.
            float dx = 0.5f * (frame.Width - size.Width) + offset;
            float dy = 0.5f * (frame.Height - size.Height);
            return new PinnedText(text, font, frame, dx, dy);
        }

        #endregion

        #region Constructor

        private PinnedText(string text, Font font, RectangleF frame, float dx, float dy)
        {
            _dx = dx;
            _dy = dy;
            Text = text;
            Font = font;
            Frame = frame;
        }

        #endregion

        #region Public methods

        public Font Font { get; }
        public string Text { get; }
        public RectangleF Frame { get; }

        public PinnedText Rebase(PointF newFrameLocation)
        {
            return new PinnedText(Text, Font, new RectangleF(newFrameLocation, Frame.Size), _dx, _dy);
        }

        public void Draw(Graphics graphics, Color colour)
        {
            var location = new PointF(Frame.Left + _dx, Frame.Top + _dy);
            graphics.DrawText(Font, colour, location, Text);
        }

        #endregion

        /// <summary>
        /// Fixed when the object is created. Rebase carries them over unchanged, so only the frame
        /// location moves.
        /// </summary>
        private float _dx;
        private float _dy;
    }
}
