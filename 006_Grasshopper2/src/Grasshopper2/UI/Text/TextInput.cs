/*
 * A single-line text editor that keeps its text, caret and selection block in one TextWithCaret
 * value, changes that value in response to mouse, key and text-input events, and paints it. Each
 * edit or caret move makes a new value and assigns it through the Text property, which raises the
 * change callbacks. Draw must run before mouse hit testing works, because TypesetText stores the
 * per-grapheme rectangles in _chars and both CharAt and XAt read them. Until the first draw, and
 * whenever the text is empty, there is no layout, so clicks and drags have no characters to hit.
 */
using System;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;

using static Grasshopper2.Prose;

using RectangleF = Eto.Drawing.RectangleF;

namespace Grasshopper2.UI.Text
{
  public sealed class TextInput
  {

    /// <summary>
    /// Never null: the constructors and the Text setter both replace null with Empty.
    /// </summary>
    TextWithCaret _text = TextWithCaret.Empty;

    /// <summary>
    /// We assume that any mouse activity that took place on this set of characters
    /// is targeted at editing this text. So we should capture mouse events.
    /// </summary>
    RectangleF[] _chars;

    public TextInput(string initial,
      string placeholder = null) :
      this(new TextWithCaret(initial ?? string.Empty), placeholder)
    { }

    public TextInput(TextWithCaret initial,
      string placeholder = null)
    {
      Text = initial ?? TextWithCaret.Empty;
      Placeholder = placeholder;
    }

    public bool ReadOnly { get; set; }
    public string Placeholder { get; set; }
    public bool Focus { get; set; }

    /// <summary>
    /// The setter does nothing when given the same instance. It raises TextChanged only when the
    /// string differs by ordinal comparison. It raises DisplayChanged for any new instance, so a
    /// caret-only move still triggers a repaint.
    /// </summary>
    public TextWithCaret Text
    {
      get { return _text; }
      private set
      {
        if (value is null)
          value = TextWithCaret.Empty;

        // The cast to object forces a reference comparison, so an equal but distinct instance
        // still counts as a change.
        if ((object)_text == value)
          return;  // Ignore change.

        bool eq = string.Equals(_text.Text, value.Text, StringComparison.Ordinal);
        _text = value;
        if (!eq)
          TextChanged?.Invoke(value.Text);
        DisplayChanged?.Invoke();
      }
    }

    public void SetText(string text)
    {
      if (text == null)
        text = string.Empty;
      // Puts the caret at the end with a block of minus the length, which selects everything. For
      // "abc" the caret is 3 and the block is -3, spanning boundaries 0 to 3.
      SetText(new TextWithCaret(text, text.Length, -text.Length));
    }

    public void SetText(TextWithCaret text)
    {
      if (text is null)
        text = new TextWithCaret(string.Empty);
      Text = text;
      // Raises TextChanged here as well, even when the string itself did not change.
      TextChanged?.Invoke(text.Text);
    }

    public Action<string> TextChanged { get; set; }
    public Action DisplayChanged { get; set; }
    public Action EnterPressed { get; set; }
    public Action EscapePressed { get; set; }

    /// <summary>
    /// A primary click collapses any selection and places the caret at the boundary nearest the
    /// pointer. It sets Focus even on empty text, and Capture routes the following moves of the
    /// drag here.
    /// </summary>
    public Response RespondToMouseDown(ResponseMouseArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        if (!Text.IsEmpty)
        {
          var charIndex = CharAt(e.ContentLocation.X);
          Text = new TextWithCaret(Text.Text, charIndex, 0);
        }
        Focus = true;
        return Response.Capture;
      }
      return Response.Ignored;
    }

    /// <summary>
    /// Dragging keeps the caret as the anchor and sets the block to the signed distance to the
    /// boundary under the pointer. For example, caret 2 with the pointer at boundary 5 gives block
    /// 3, and the pointer at boundary 0 gives block -2.
    /// </summary>
    public Response RespondToMouseMove(MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        int charIndex = CharAt(e.Location.X);
        Text = Text.WithBlock(charIndex - Text.Caret);
        return Response.Handled;
      }
      return Response.Ignored;
    }

    public Response RespondToMouseUp(ResponseMouseArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        return Response.Handled;
      }
      return Response.Ignored;
    }

    public Response RespondToKeyDown(KeyEventArgs e)
    {
      // Keys are ignored without focus, which is set only by a primary mouse down.
      if (!Focus)
      {
        return Response.Ignored;
      }
      switch (e.Key)
      {
        case Keys.Escape:
          EscapePressed?.Invoke();
          // Collapses the selection after the listener has been notified.
          Text = Text.WithBlock(0);
          break;

        case Keys.Delete:
          if (!ReadOnly)
            Text = Text.DeleteAfter();
          break;

        case Keys.Backspace:
          if (!ReadOnly)
            Text = Text.DeleteBefore();
          break;

        case Keys.Left:
          Text = Text.MoveCaret(-1, false);
          break;

        case Keys.Right:
          Text = Text.MoveCaret(1, false);
          break;

        case Keys.Home:
          // Moving by the whole length reaches the start from any caret position. End does the
          // same in the other direction.
          Text = Text.MoveCaret(-Text.Text.Length, true);
          break;

        case Keys.End:
          Text = Text.MoveCaret(Text.Text.Length, true);
          break;

        case Keys.Enter:
          EnterPressed?.Invoke();
          break;

        default:
          // Clearing Handled and returning Ignored lets unlisted keys reach other handlers.
          e.Handled = false;
          return Response.Ignored;
      }

      return Response.Handled;
    }

    public Response RespondToTextInput(TextInputEventArgs e)
    {
      // Read-only input still reports Handled, so typed characters are swallowed rather than
      // passed on.
      if (ReadOnly)
        return Response.Handled;
      string key = e.Text;
      if (!string.IsNullOrEmpty(key))
        Text = Text.Insert(key, true, false);
      return Response.Handled;
    }

    /// <summary>
    /// Maps a caret boundary index to an x coordinate. Index i gives the left edge of grapheme i,
    /// indices at or below 0 clamp to the first left edge, and indices at or past the count give
    /// the last right edge. With no layout it returns 0.
    /// </summary>
    float XAt(int charIndex)
    {
      if (_chars.IsNullOrEmpty())
        return 0.0f;

      if (charIndex <= 0)
        return _chars[0].Left;
      else if (charIndex < _chars.Length)
        return _chars[charIndex].Left;
      else
        return _chars.Last().Right;
    }

    /// <summary>
    /// Returns the boundary nearest x: it finds the grapheme whose centre is closest, then picks
    /// the boundary before it if x lies left of that centre and the boundary after it otherwise.
    /// With centres at 5, 15 and 25 and x = 17, grapheme 1 wins and the result is 2. Returns -1
    /// when nothing has been typeset.
    /// </summary>
    int CharAt(float xCoordinate)
    {
      if (_chars.IsNullOrEmpty())
        return -1;

      float closestDist = float.MaxValue;
      int closestIdx = -1;

      for (int i = 0; i < _chars.Length; i++)
      {
        var center = _chars[i].MiddleX;
        var dist = Math.Abs(center - xCoordinate);
        if (dist < closestDist)
        {
          closestDist = dist;
          if (xCoordinate < center)
            closestIdx = i;
          else
            closestIdx = i + 1;
        }
      }
      return closestIdx;
    }

    public void Draw(Graphics graphics, RectangleF bounds)
    {
      Draw(
        graphics, bounds,
        ReadOnly ? SystemColors.ControlText : SystemColors.ControlText.MoveTo(
          SystemColors.ControlBackground, 0.5f, true),
        ReadOnly ? OpenColor.Gray9 : OpenColor.Blue9,
        ReadOnly ? OpenColor.Gray2 : OpenColor.Blue2
        );
    }

    public void Draw(Graphics graphics, RectangleF bounds,
      Color text, Color caret, Color block)
    {
      // The layout from the previous frame is discarded. TypesetText rebuilds it, so hit tests use
      // what was last drawn.
      _chars = null;

      bounds = bounds.AdjustSides(-2.0f, -2.0f);
      TypesetText(bounds);
      // The block is painted first, so the caret and the text appear on top of the highlight.
      DrawBlock(graphics, bounds, block);
      DrawCaret(graphics, bounds, caret);
      DrawText(graphics, bounds, text);
    }

    Font Font => OsFonts.Default(10);

    void TypesetText(RectangleF bounds)
    {
      string text = Text.Text;
      if (string.IsNullOrEmpty(text))
      {
        _chars = null;
        return;
      }

      // Font metrics.
      var fm = Font.MeasureString(text);
      var xy = bounds.Location;

      // Centres the text only when it fits. Wider text stays at the left edge, so its beginning
      // remains visible.
      if (fm.Width < bounds.Width)
        xy.X = bounds.MiddleX - 0.5f * fm.Width;
      if (fm.Height < bounds.Height)
        xy.Y = bounds.MiddleY - 0.5f * fm.Height - 2.0f;

      // One rectangle per grapheme, positioned from xy. DrawText later uses the first rectangle's
      // location as the text origin.
      _chars = Font.MeasureGraphemeRanges(text, xy);
    }

    void DrawCaret(Graphics graphics, RectangleF bounds, Color colour)
    {
      if (!Focus)
        return;

      // Without glyphs the caret sits in the middle, where the centred placeholder is drawn.
      float xpos = bounds.MiddleX;
      if (!_chars.IsNullOrEmpty())
        xpos = XAt(Text.Caret);

      xpos = (float)Math.Round(xpos);
      const float HT = 2.0f;

      float top = (float)Math.Round(bounds.Top);
      float bot = (float)Math.Round(bounds.Bottom - 3.0f);

      // The caret is a vertical stem with short horizontal ticks at the top and bottom. The ticks
      // start 1 pixel to either side of the stem and end HT pixels from it.
      graphics.DrawLine(colour, 1.0f, new LineF(xpos, top + 1.0f, xpos, bot - 1.0f));

      graphics.DrawLine(colour, 1.0f, new LineF(xpos - 1.0f, top, xpos - HT, top));
      graphics.DrawLine(colour, 1.0f, new LineF(xpos + 1.0f, top, xpos + HT, top));

      graphics.DrawLine(colour, 1.0f, new LineF(xpos - 1.0f, bot, xpos - HT, bot));
      graphics.DrawLine(colour, 1.0f, new LineF(xpos + 1.0f, bot, xpos + HT, bot));

    }

    void DrawBlock(Graphics graphics, RectangleF bounds, Color colour)
    {
      if (_chars.IsNullOrEmpty())
        return;

      if (Text.Block != 0)
      {
        int leftPos = (int)XAt(Text.BlockStart);
        int rightPos = (int)XAt(Text.BlockEnd);
        const float H = 4.0f;

        float top = (float)Math.Round(bounds.Top) + 1.0f;
        float bot = (float)Math.Round(bounds.Bottom - H);
        // A selection whose ends land on the same whole pixel is not drawn.
        if (leftPos != rightPos)
          graphics.FillRectangle(colour,
            RectangleF.FromSides(leftPos, top, rightPos, bot));

      }
    }

    void DrawText(Graphics graphics, RectangleF bounds, Color colour)
    {
      string text = Text.Text;
      // Whitespace-only text falls through to the placeholder branch. Because of this check,
      // _chars is never empty when it is read here.
      if (!string.IsNullOrWhiteSpace(text))
      {
        using (SolidBrush brush = new SolidBrush(colour))
        {
          graphics.DrawText(Font, brush, _chars[0].Location, text);
        }
      }
      else if (!string.IsNullOrWhiteSpace(Placeholder))
      {
        // The placeholder is drawn at half alpha, centred in the bounds, and trimmed with an
        // ellipsis when too wide.
        using (SolidBrush brush = new SolidBrush(colour.WithA(0.5f)))
        {
          graphics.DrawText(
            Font, brush, bounds, Placeholder,
            FormattedTextWrapMode.None,
            FormattedTextAlignment.Center,
            FormattedTextTrimming.CharacterEllipsis
            );
        }
      }
    }

  }

}
