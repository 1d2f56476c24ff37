/*
 * A read-only, unwrapped, monospaced rich-text log on which each message is appended as one line
 * built from coloured, optionally bold or italic fragments. The overloads funnel into the
 * fragment-style-array version. That version inserts the joined text at the end of the buffer,
 * then walks the fragments again to style each character span. Clear empties the buffer.
 */
using Grasshopper2.Eto.Drawing;
using Rhino.UI;
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.UI
{
  public sealed class FeedbackArea : Drawable
  {
    private readonly RichTextArea _area;

    public FeedbackArea()
    {
      _area = new RichTextArea { Wrap = false, ReadOnly = true };
      _area.Font = StandardFonts.Mono();
      _area.BackgroundColor = SystemColors.Control;
      Content = _area;

      SizeChanged += OnSizeChanged;
    }

    /// <summary>
    /// The inner text area is sized by hand to match this drawable whenever the drawable's size
    /// changes.
    /// </summary>
    private void OnSizeChanged(object sender, EventArgs eventArgs)
    {
      _area.Width = Width;
      _area.Height = Height;
    }

    public bool ReadOnly
    {
      get => _area.ReadOnly;
      set => _area.ReadOnly = value;
    }

    public Font Font
    {
      get => _area.Font;
      set => _area.Font = value;
    }

    public void Clear()
    {
      _area.Buffer.Clear();
    }

    /// <summary>
    /// The end of the current text, which is where each new message is inserted.
    /// </summary>
    private int Length => _area.Text.Length;

    public void AddMessage(string message)
    {
      AddMessage(message, SystemColors.ControlText);
    }

    public void AddMessage(string message, Color colour)
    {
      AddMessage(new (string fragment, Color colour)[] { (message, colour) });
    }

    public void AddMessage(params (string fragment, Color colour)[] fragments)
    {
      (string fragment, Color colour, FontStyle style)[] calcs = new (string fragment, Color colour, FontStyle style)[fragments.Length];
      for (int f = 0; f < fragments.Length; f++)
      {
        calcs[f] = (fragments[f].fragment, fragments[f].colour, FontStyle.None);
      }

      AddMessage(calcs);
    }

    /// <summary>
    /// Styling ranges are inclusive. For fragments "Error:" and "bad" inserted at offset 10, the
    /// spans are 10..15 and 16..18. The appended newline keeps whatever style the buffer gives it.
    /// The array must hold at least one fragment, because fragments[0] is read before the loop.
    /// </summary>
    public void AddMessage(params (string fragment, Color colour, FontStyle style)[] fragments)
    {
      string wholeMessage = fragments[0].fragment;
      for (int f = 1; f < fragments.Length; f++)
      {
        wholeMessage += fragments[f].fragment;
      }

      wholeMessage += Environment.NewLine;

      int insertStart = Length;
      var buffer = _area.Buffer;
      buffer.Insert(insertStart, wholeMessage);
      int fragmentStart = insertStart;
      for (int f = 0; f < fragments.Length; f++)
      {
        // Math.Max keeps the end at or after the start when a fragment is empty, so the range
        // never runs backwards.
        int fragmentEnd = fragmentStart + Math.Max(0, fragments[f].fragment.Length - 1);
        buffer.SetForeground(new global::Eto.Forms.Range<int>(fragmentStart, fragmentEnd), fragments[f].colour);
        buffer.SetBold(new global::Eto.Forms.Range<int>(fragmentStart, fragmentEnd), (fragments[f].style & FontStyle.Bold) == FontStyle.Bold);
        buffer.SetItalic(new global::Eto.Forms.Range<int>(fragmentStart, fragmentEnd), (fragments[f].style & FontStyle.Italic) == FontStyle.Italic);
        // Advance by the full length, not the inclusive end, so the next fragment starts right
        // after this one.
        fragmentStart += fragments[f].fragment.Length;
      }
    }
  }
}
