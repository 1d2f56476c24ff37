/*
 * A single-line toolbar text box. It keeps an immutable caret-and-selection value that each edit
 * replaces with a new one. Each draw measures every character's rectangle into _ranges, scrolled
 * so the caret stays visible. Mouse hit-testing and the caret and selection drawing all read those
 * rectangles, so clicks map to where the characters were last drawn. Key and text input edit the
 * value, raise TextChanged when the text changes, and ask the bar to redraw.
 */
using System;
using System.ComponentModel;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;

#pragma warning disable CS1591

namespace Grasshopper.UI.Toolbar
{
  public sealed class TextField : BarElement
  {
    /// <summary>
    /// One rectangle per character in global coordinates, rebuilt on every draw; null when the text
    /// is empty.
    /// </summary>
    RectangleF[] _ranges;

    public TextField(IIcon icon, Nomen nomen, string initial, string placeholder) : base(icon, nomen, 1)
    {
      Text = new Prose.TextWithCaret(initial);
      Placeholder = placeholder;
      SetSizeLimits(104, int.MaxValue);
    }

    public bool ReadOnly
    {
      get;
      set;
    }

    public string Placeholder { get; }

    public Prose.TextWithCaret Text { get; private set; }

    public void SetText(string text)
    {
      text = text ?? string.Empty;
      // Caret at the end with a block of minus the length reaching back to the start, so the whole
      // new text is selected.
      Text = new Prose.TextWithCaret(text, text.Length, -text.Length);
      OnTextChanged();
    }

    public event EventHandler<string> TextChanged;

    void OnTextChanged()
    {
      TextChanged?.Invoke(this, Text.Text);
    }

    public Action EnterPressed { get; set; }
    public Action EscapePressed { get; set; }

    public Control BaseControl { get; set; }

    protected override Response RespondToMouseDown(MouseEventArgs e, int subElementIndex)
    {
      if (!Text.IsEmpty)
        Text = new Prose.TextWithCaret(Text.Text, RangeIndex(e.Location.X));
      HasFocus = true;
      return Response.Capture;
    }

    public override Response RespondToMouseMove(MouseEventArgs e)
    {
      if (!HasFocus)
        return Response.Ignored;
      if (e.Buttons != MouseButtons.Primary)
        return Response.Ignored;
      var i = RangeIndex(e.Location.X);
      // The block is measured from the caret, so dragging left gives a negative block.
      Text = Text.WithBlock(i - Text.Caret);
      return Response.Handled;
    }

    public override Response RespondToMouseUp(MouseEventArgs e)
    {
      return Response.Handled;
    }

    public override Response RespondToKeyDown(KeyEventArgs e)
    {
      if (!HasFocus)
        return Response.Ignored;
      // Assumed handled; only the default case clears the flag for keys this field does not use.
      e.Handled = true;
      switch (e.Key)
      {
        case Keys.Delete:
          // A read-only field still swallows the key, so it does not reach other handlers.
          if (ReadOnly)
            return Response.Handled;
          Text = Text.DeleteAfter();
          OnTextChanged();
          break;
        case Keys.Backspace:
          if (ReadOnly)
            return Response.Handled;
          Text = Text.DeleteBefore();
          OnTextChanged();
          break;
        case Keys.Left:
          Text = Text.MoveCaret(-1);
          break;
        case Keys.Right:
          Text = Text.MoveCaret(+1);
          break;
        case Keys.Home:
          Text = Text.MoveCaret(-Text.Text.Length, true);
          break;
        case Keys.End:
          Text = Text.MoveCaret(Text.Text.Length, true);
          break;
        case Keys.Enter:
          EnterPressed?.Invoke();
          break;
        case Keys.Escape:
          if (EscapePressed != null)
          {
            EscapePressed?.Invoke();
            break;
          }
          // With no Escape callback assigned, Escape just clears the selection.
          Text = Text.WithBlock(0);
          break;
        default:
          e.Handled = false;
          return Response.Ignored;
      }
      Bar.Control?.ScheduleRedraw();
      return Response.Handled;
    }

    public override Response RespondToTextInput(TextInputEventArgs e)
    {
      // Typed text is swallowed without any change to the text.
      if (ReadOnly)
        return Response.Handled;
      var text = e.Text;
      if (!string.IsNullOrEmpty(text))
      {
        var old = Text.Text;
        Text = Text.Insert(text, true);
        var hew = Text.Text;
        // Raises TextChanged only when the insert really changed the text.
        if (!string.Equals(old, hew))
          OnTextChanged();
        e.Cancel = true;
        Bar.Control?.ScheduleRedraw();
      }
      return Response.Handled;
    }

    /// <summary>
    /// X of the boundary before a character index. Indices at or past the end give the right edge
    /// of the last character, which is where the caret sits after the final character.
    /// </summary>
    float RangeX(int index)
    {
      if (_ranges.IsNullOrEmpty())
        return 0f;
      if (index <= 0 )
        return _ranges[0].Left;
      if (index < _ranges.Length )
        return _ranges[index].Left;
      return _ranges.Last().Right;
    }

    /// <summary>
    /// Nearest character boundary to x: it finds the character whose middle is closest, then picks
    /// the boundary before or after it. Example: middles at 5, 15 and 25 with x = 17 give 2, the
    /// boundary after the second character. Returns -1 when nothing is typeset.
    /// </summary>
    int RangeIndex(float x)
    {
      if (_ranges.IsNullOrEmpty())
        return -1;
      var dist = float.MaxValue;
      var indx = -1;
      for (var i = 0; i < _ranges.Length; i++)
      {
        var r = _ranges[i];
        var m = r.MiddleX;
        var d = Math.Abs(m - x);
        if (d < dist)
        {
          dist = d;
          if (x < m)
            indx = i;
          else
            indx = i + 1;
        }
      }
      return indx;
    }

    protected override void DrawSubElement(Context context, int index, SlabF slab, Shade shade)
    {
      // Cleared first so that, if typesetting finds no text, no earlier rectangles are left in
      // place.
      _ranges = null;
      shade = shade.WithApex(SystemColors.ControlBackground);
      slab = new SlabF(slab.Bounds, 0, slab.Corners);
      if (shade.Overlay.IsAssigned)
        context.Graphics.DrawShapeBackground(slab, shade);
      else
        context.Graphics.DrawShape(slab, shade);
      var bounds = slab.Apex;
      if (Icon != null)
      {
        // The icon takes a 24 px column on the right, which is removed from the text area.
        bounds = bounds.AdjustSides(0, 0, -24, 0);
        var iconBounds = new RectangleF(bounds.Right, bounds.Top, 24, bounds.Height);
        var iconContext = new IconContext(context, iconBounds.AdjustSides(-2f), shade.Apex);
        Icon?.Draw(iconContext);
      }
      bounds = bounds.AdjustSides(-2f, -2f);
      TypesetText(bounds);
      // The selection is drawn before the caret and text, so it sits underneath the characters.
      DrawBlock(context.Graphics, bounds);
      DrawCaret(context.Graphics, bounds);
      DrawText(context.Graphics, bounds);
      if (shade.Overlay.IsAssigned)
        context.Graphics.DrawShapeForeground(slab, shade);
    }

    Font Font => SystemFonts.Default();

    void TypesetText(RectangleF bounds)
    {
      var text = Text.Text;
      if (string.IsNullOrEmpty(text))
      {
        _ranges = null;
        return;
      }
      // Measured at the origin, then centred, and moved to bounds only at the end.
      var ranges = Font.MeasureCharacterRanges(text, PointF.Empty);
      var tw = ranges.Last().Right;
      var th = 0f;
      for (var i = 0; i < ranges.Length; i++)
        th = Math.Max(th, ranges[i].Height);
      var tx = bounds.Width / 2 - tw / 2;
      var ty = bounds.Height / 2 - th / 2;
      // For text wider than the box, the caret is centred and then clamped so neither edge leaves
      // a gap. Example: width 100, text 300, caret at 20 gives tx 30; sl is 30, so tx becomes 0
      // and the text sits flush left.
      if (tw > bounds.Width)
      {
        var cx = 0f;
        if (Text.Caret >= ranges.Length)
          cx = tw;
        else
          cx = ranges[Text.Caret].Left;
        tx = bounds.Width / 2 - cx;
        var sl = tx;
        var sr = bounds.Width - (tw + tx);
        if (sl > 0)
          tx -= sl;
        else if (sr > 0)
          tx += sr;
      }
      tx += bounds.X;
      ty += bounds.Y;
      for (var i = 0; i < ranges.Length; i++)
        ranges[i] = ranges[i].Move(tx, ty);
      _ranges = ranges;
    }    

    void DrawCaret(Graphics graphics, RectangleF bounds)
    {
      // The caret is only drawn while the field has focus; for empty text it sits in the middle.
      if (!HasFocus) return;
      var x = bounds.MiddleX;
      if (!_ranges.IsNullOrEmpty())
        x = RangeX(Text.Caret);
      // Rounded so the 1 px lines land on whole pixels.
      x = (float) Math.Round(x);
      var y1 = (float) Math.Round(bounds.Top);
      var y2 = (float) Math.Round(bounds.Bottom - 3);
      graphics.DrawLine(OpenColor.Blue9, 1f, new LineF(x, y1 + 1, x, y2 - 1));
      // Short ticks on each side of the caret at its top and bottom.
      graphics.DrawLine(OpenColor.Blue9, 1f, new LineF(x - 1, y1, x - 2, y1));
      graphics.DrawLine(OpenColor.Blue9, 1f, new LineF(x + 1, y1, x + 2, y1));
      graphics.DrawLine(OpenColor.Blue9, 1f, new LineF(x - 1, y2, x - 2, y2));
      graphics.DrawLine(OpenColor.Blue9, 1f, new LineF(x + 1, y2, x + 2, y2));
    }

    void DrawBlock(Graphics graphics, RectangleF bounds)
    {
      if (_ranges.IsNullOrEmpty()) return;
      if (Text.Block != 0)
      {
        var x1 = (int) RangeX(Text.BlockStart);
        var x2 = (int) RangeX(Text.BlockEnd);
        var y1 = (float) Math.Round(bounds.Top) + 1;
        var y2 = (float) Math.Round(bounds.Bottom - 4);
        // A zero-width block draws nothing. The selection is blue while focused and grey
        // otherwise.
        if (x1 != x2)
          if (HasFocus)
            graphics.FillRectangle(OpenColor.Blue2, RectangleF.FromSides(x1, y1, x2, y2));
          else
            graphics.FillRectangle(OpenColor.Gray2, RectangleF.FromSides(x1, y1, x2, y2));
      }
    }

    /// <summary>
    /// Characters are drawn one at a time so each can fade on its own. Text that is empty or only
    /// whitespace shows the placeholder at 30% opacity instead.
    /// </summary>
    void DrawText(Graphics graphics, RectangleF bounds)
    {
      var text = Text.Text;
      if (!string.IsNullOrWhiteSpace(text))
      {
        var limit = Math.Min(text.Length, _ranges.Length);
        var also = graphics.ClipBounds;
        for (var index = 0; index < limit; index++)
        {
          var range = _ranges[index];
          // Characters wholly left of the box are skipped; the first one wholly right of it ends
          // the loop.
          if (range.Right < bounds.Left)
            continue;
          if (range.Left > bounds.Right)
            break;
          var clipping = range.Left < bounds.Left || range.Right > bounds.Right;
          // A clip is set only for characters that straddle an edge, and the earlier clip is
          // restored afterwards.
          if (clipping)
            graphics.SetClip(bounds);
          var proximityToClip = Math.Min(Math.Abs(range.MiddleX - bounds.Left), Math.Abs(range.MiddleX - bounds.Right));
          // Characters fade out near either edge: 0 px maps to 0.1 opacity and 20 px or more to
          // full. Example: 10 px from an edge gives 0.55.
          proximityToClip = proximityToClip.Map(0, 20, .1f, 1).Clip();
          // Characters within 3 positions of the caret always draw at full opacity.
          if (Math.Abs(index - Text.Caret) < 4)
            proximityToClip = 1f;
          using (var brush = new SolidBrush(SystemColors.ControlText.WithA(proximityToClip)))
          graphics.DrawText(Font, brush, range.Location, text[index].ToString());
          if (clipping)
            graphics.SetClip(also);
        }
      }
      else if (!string.IsNullOrWhiteSpace(Placeholder))
        using (var brush = new SolidBrush(SystemColors.ControlText.WithA(.3f)))
        graphics.DrawText(Font, brush, bounds, Placeholder, FormattedTextWrapMode.None, FormattedTextAlignment.Center, FormattedTextTrimming.Character);
    }
  }
}
