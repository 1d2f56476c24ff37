/*
 * Turns mouse, keyboard and text-input events into new TextWithCaret values and paints the field.
 * Every change goes through the private Text setter, which raises DisplayChanged for each new
 * value and TextChanged only when the characters differ. Hit testing depends on drawing: Draw lays
 * out per-character rectangles into _chars, and the mouse handlers map the pointer's x to a
 * character index from that layout, so CharAt returns -1 until a layout exists. Painting puts the
 * selection block down first, then the caret, then the text on top.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI.Flex;
using Prose;
using System;
using System.Linq;
using static Eto.Drawing.OpenColor;

namespace Grasshopper.UI.Text
{
    using Extensions;

    /// <summary>
    /// A TextInput represents a text input field, taking in appropriate mouse and keyboard events and
    /// maintains the text being entered and manages text-manipulation operations like moving the
    /// cursor or deleting text.
    /// </summary>
    public sealed class TextInput
    {
        public TextInput(string initial, string placeholder = null) :
          this(new TextWithCaret(initial ?? string.Empty), placeholder) { }

        public TextInput(TextWithCaret initial, string placeholder = null)
        {
            // _text is seeded before the setter runs so the setter can compare contents against a
            // non-null value. No handlers can be attached yet, so nothing is raised here.
            _text = TextWithCaret.Empty;
            Text = initial ?? TextWithCaret.Empty;
            Placeholder = placeholder;
        }

        public bool ReadOnly { get; set; }
        public string Placeholder { get; set; }

        #region Text

        public bool Focus { get; set; }

        private TextWithCaret _text;

        public TextWithCaret Text
        {
            get => _text;
            private set
            {
                if (value == null)
                    value = TextWithCaret.Empty;

                // Reassigning the same instance raises nothing. Caret or block moves that keep the
                // characters raise only DisplayChanged.
                if (ReferenceEquals(_text, value))
                    return;

                var sameTextContent = string.Equals(_text.Text, value.Text, StringComparison.Ordinal);
                _text = value;

                if (!sameTextContent)
                    TextChanged?.Invoke(value.Text);

                DisplayChanged?.Invoke();
            }
        }

        public void SetText(string text)
        {
            if (text == null)
                text = string.Empty;

            // The caret sits at the end with a block reaching back the full length, spanning the
            // whole text: "abc" gives caret 3 and block -3.
            SetText(new TextWithCaret(text, text.Length, -text.Length));
        }

        public void SetText(TextWithCaret text)
        {
            if (text == null)
                text = new TextWithCaret(string.Empty);

            Text = text;
            // Listeners get TextChanged here even when the content is unchanged. When the content
            // does change, they get it from the setter and again from this line.
            TextChanged?.Invoke(text.Text);
        }

        #endregion

        #region Io/O

        public Action<string> TextChanged { get; set; }

        public Action DisplayChanged { get; set; }

        public Action EnterPressed { get; set; }
        public Action EscapePressed { get; set; }

        #endregion

        #region Mouse

        public Response RespondToMouseDown(MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary)
            {
                // With empty text there is nothing to place the caret in, but focus is still
                // taken. Returning Capture lets the following moves and the release come to this
                // field.
                if (!Text.IsEmpty)
                    Text = new TextWithCaret(Text.Text, CharAt(e.Location.X), 0);

                Focus = true;
                return Response.Capture;
            }

            return Response.Ignored;
        }

        public Response RespondToMouseMove(MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary)
            {
                var index = CharAt(e.Location.X);
                // The block is the signed distance from the caret to the index under the pointer:
                // with the caret at 2, index 5 gives block 3 and index 0 gives -2.
                Text = Text.WithBlock(index - Text.Caret);
                return Response.Handled;
            }

            return Response.Ignored;
        }

        public Response RespondToMouseUp(MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary)
            {
                return Response.Handled;
            }

            return Response.Ignored;
        }

        #endregion

        #region Keyboard

        public Response RespondToKeyDown(KeyEventArgs e)
        {
            if (!Focus)
                return Response.Ignored;

            switch (e.Key)
            {
                case Keys.Home:
                    // Moving by the full text length is enough to reach either end from any caret
                    // position.
                    Text = Text.MoveCaret(-Text.Text.Length, true);
                    break;
                case Keys.End:
                    Text = Text.MoveCaret(Text.Text.Length, true);
                    break;
                case Keys.Left:
                    Text = Text.MoveCaret(-1, false);
                    break;
                case Keys.Right:
                    Text = Text.MoveCaret(+1, false);
                    break;
                case Keys.Delete:
                    // Read-only fields still allow caret movement; only editing keys are blocked.
                    if (!ReadOnly)
                        Text = Text.DeleteAfter();
                    break;
                case Keys.Backspace:
                    if (!ReadOnly)
                        Text = Text.DeleteBefore();
                    break;
                case Keys.Enter:
                    EnterPressed?.Invoke();
                    break;
                case Keys.Escape:
                    EscapePressed?.Invoke();
                    // The callback runs before the block is cleared, so a handler still sees the
                    // current selection.
                    Text = Text.WithBlock(0);
                    break;
                default:
                    // Unhandled keys are marked as not handled so the host control can process
                    // them.
                    e.Handled = false;
                    return Response.Ignored;
            }

            return Response.Handled;
        }

        public Response RespondToTextInput(TextInputEventArgs e)
        {
            if (ReadOnly)
                return Response.Handled;

            var text = e.Text;
            if (!string.IsNullOrEmpty(text))
                Text = Text.Insert(text, true, false);

            return Response.Handled;
        }

        #endregion

        #region Hit Testing

        /// <summary>
        /// Per-character rectangles from the last layout. They are null when the text is empty or
        /// before any Draw, and reset at the start of every Draw.
        /// </summary>
        private RectangleF[] _chars;

        /// <summary>
        /// Clamps the index to the laid-out range: at or below 0 it gives the left edge of the
        /// first character, and at or past the end it gives the right edge of the last, so index 3
        /// of "abc" lands after the c.
        /// </summary>
        private float XAt(int charIndex)
        {
            if (_chars.IsNullOrEmpty())
                return 0.0f;

            if (charIndex <= 0)
                return _chars[0].Left;

            if (charIndex < _chars.Length)
                return _chars[charIndex].Left;

            return _chars.Last().Right;
        }

        /// <summary>
        /// Picks the character whose middle is nearest to x and returns its index when x is left of
        /// that middle, or the next index otherwise. With middles 5, 15 and 25, x = 17 is nearest
        /// to 15 and lies to its right, giving 2. A tie keeps the earlier character because the
        /// comparison is strict.
        /// </summary>
        private int CharAt(float xCoordinate)
        {
            if (_chars.IsNullOrEmpty())
                return -1;

            var minDistance = float.MaxValue;
            var idx = -1;

            for (var i = 0; i < _chars.Length; i++)
            {
                var middle = _chars[i].MiddleX;
                var distance = Math.Abs(middle - xCoordinate);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    if (xCoordinate < middle)
                        idx = i;
                    else
                        idx = i + 1;
                }
            }

            return idx;
        }


        #endregion

        #region Drawing

        public void Draw(Graphics graphics, RectangleF bounds)
        {
            // Read-only text uses the plain control text colour; editable text is moved toward the
            // background colour with factor 0.5. Caret and block use grey in read-only fields and
            // blue otherwise.
            Draw(graphics,
              bounds: bounds,
              text: ReadOnly ? SystemColors.ControlText : SystemColors.ControlText.MoveTo(SystemColors.ControlBackground, .5f, true),
              caret: ReadOnly ? Gray9 : Blue9,
              block: ReadOnly ? Gray2 : Blue2
            );
        }

        public void Draw(Graphics graphics, RectangleF bounds,
          Color text, Color caret, Color block)
        {
            _chars = null;
            // A negative amount insets the bounds by 2 on every side before layout and painting.
            bounds = bounds.AdjustSides(-2, -2);

            TypesetText(bounds);
            DrawBlock(graphics, bounds, block);
            DrawCaret(graphics, bounds, caret);
            DrawText(graphics, bounds, text);
        }

        private Font Font => SystemFonts.Default(size: 10);

        private void TypesetText(RectangleF bounds)
        {
            var text = Text.Text;
            if (string.IsNullOrEmpty(text))
            {
                _chars = null;
                return;
            }

            var size = Font.MeasureString(text);

            var offset = bounds.Location;

            // Text is centred horizontally only when it fits; wider text starts at the left edge
            // so its beginning stays visible. For example, bounds at x 0 with width 100 and text
            // 40 wide give offset x 30. Vertical centring is lifted by 2 pixels.
            if (size.Width < bounds.Width)
                offset.X = bounds.MiddleX - .5f * size.Width;

            if (size.Height < bounds.Height)
                offset.Y = bounds.MiddleY - .5f * size.Height - 2;

            _chars = Font.MeasureCharacterRanges(text, offset);
        }

        private void DrawCaret(Graphics graphics, RectangleF bounds, Color colour)
        {
            if (!Focus)
                return;

            // With no layout, the caret sits at the centre of the bounds, where placeholder text
            // would appear.
            var x = bounds.MiddleX;
            if (!_chars.IsNullOrEmpty())
                x = XAt(Text.Caret);

            // Rounding to whole pixels keeps the one-pixel caret line from smearing across two
            // columns. The short horizontal ticks at top and bottom form small serifs.
            x = (float)Math.Round(x);
            var top = (float)Math.Round(bounds.Top);
            var bottom = (float)Math.Round(bounds.Bottom - 3);

            graphics.DrawLine(colour, 1, new LineF(x, top + 1, x, bottom - 1));

            graphics.DrawLine(colour, 1, new LineF(x - 1, top, x - 2, top));
            graphics.DrawLine(colour, 1, new LineF(x + 1, top, x + 2, top));

            graphics.DrawLine(colour, 1, new LineF(x - 1, bottom, x - 2, bottom));
            graphics.DrawLine(colour, 1, new LineF(x + 1, bottom, x + 2, bottom));
        }



        private void DrawBlock(Graphics graphics, RectangleF bounds, Color colour)
        {
            if (_chars.IsNullOrEmpty())
                return;

            if (Text.Block != 0)
            {
                // Edges are truncated to whole pixels; a block whose ends fall in the same pixel
                // column is not filled.
                var left = (int)XAt(Text.BlockStart);
                var right = (int)XAt(Text.BlockEnd);
                var top = (float)Math.Round(bounds.Top) + 1;
                var bottom = (float)Math.Round(bounds.Bottom - 4);

                if (left != right)
                    graphics.FillRectangle(colour, RectangleF.FromSides(left, top, right, bottom));
            }
        }

        private void DrawText(Graphics graphics, RectangleF bounds, Color colour)
        {
            var text = Text.Text;
            // Text is drawn at the first character's location, the same offset used for the hit
            // rectangles, so clicks line up with the glyphs. Whitespace-only text falls through to
            // the placeholder branch.
            if (!string.IsNullOrWhiteSpace(text))
            {
                using (var brush = new SolidBrush(colour))
                    graphics.DrawText(Font, brush, _chars[0].Location, text);
            }
            else if (!string.IsNullOrWhiteSpace(Placeholder))
            {
                // The placeholder is drawn at half alpha, centred in the bounds and trimmed with
                // an ellipsis instead of wrapping.
                using (var brush = new SolidBrush(colour.WithA(.5f)))
                    graphics.DrawText(Font, brush, bounds, Placeholder, FormattedTextWrapMode.None, FormattedTextAlignment.Center, FormattedTextTrimming.CharacterEllipsis);
            }
        }

        #endregion
    }
}
