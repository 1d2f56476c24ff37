/*
 * Holds an ordered list of text lines and either measures them or draws them stacked from top to
 * bottom. Each line has its own style, contrast and alignment. MeasureSize and Render walk the
 * list the same way and derive each line's font from the caller's base font through StyledFont, so
 * measured heights match drawn heights. A plain string converts to a LayoutString, and marker
 * characters at its ends choose the style and contrast.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI
{
  public class StringLayout
  {
    private readonly List<LayoutString> _strings = new List<LayoutString>();

    public int Count => _strings.Count;

    public void Add(LayoutString entry)
    {
      if (entry == null)
        throw new ArgumentNullException(nameof(entry));

      _strings.Add(entry);
    }

    /// <summary>
    /// The width is that of the widest line and the height is the sum of all line heights. Lines
    /// measuring 40x12 and 60x14 give 60x26, and an empty layout gives 0x0.
    /// </summary>
    public global::Eto.Drawing.SizeF MeasureSize(global::Eto.Drawing.Font font)
    {
      float maxWidth = 0.0f;
      float totalHeight = 0.0f;

      for (int i = 0; i < _strings.Count; i++)
      {
        var str = _strings[i];
        var layoutFont = StyledFont(font, str.Style);
        var size = layoutFont.MeasureString(str.Text);
        maxWidth = Math.Max(maxWidth, size.Width);
        totalHeight += size.Height;
      }

      return new global::Eto.Drawing.SizeF(maxWidth, totalHeight);
    }

    /// <summary>
    /// Each line starts at a running y that begins at the frame top and grows by that line's
    /// measured height. The colour is the background adjusted by the line's contrast.
    /// </summary>
    public void Render(Context context, global::Eto.Drawing.Font font, global::Eto.Drawing.RectangleF frame, global::Eto.Drawing.Color background)
    {
      float y = frame.Top;

      for (int i = 0; i < _strings.Count; i++)
      {
        var str = _strings[i];

        var layoutFont = StyledFont(font, str.Style);
        var textSize = layoutFont.MeasureString(str.Text);
        var colour = background.Contrast(str.Contrast);

        switch (str.Alignment)
        {
          case global::Eto.Forms.TextAlignment.Left:
            context.Graphics.DrawText(layoutFont, colour,
              new global::Eto.Drawing.PointF(frame.X, y),
              str.Text);
            break;

          case global::Eto.Forms.TextAlignment.Center:
            // A 100 wide frame with 40 wide text starts the text 30 in. Text wider than the frame
            // gets a negative offset and sticks out on both sides.
            float offset0 = 0.5f * (frame.Width - textSize.Width);
            context.Graphics.DrawText(layoutFont, colour,
              new global::Eto.Drawing.PointF(frame.X + offset0, y),
              str.Text);
            break;

          case global::Eto.Forms.TextAlignment.Right:
            // This puts the text's right edge on the frame's right edge: a 100 wide frame with 40
            // wide text gives an offset of 60.
            float offset1 = (frame.Width - textSize.Width);
            context.Graphics.DrawText(layoutFont, colour,
              new global::Eto.Drawing.PointF(frame.X + offset1, y),
              str.Text);
            break;

          default:
            throw new ArgumentOutOfRangeException(str.Alignment.ToString());
        }

        y += textSize.Height;
      }
    }

    /// <summary>
    /// A None request keeps the base font as it is, even when that font is bold or italic. So None
    /// means no change, not plain text. A Bold or Italic request on a font that already has that
    /// style also keeps the base font. Any other request builds a new font of the same family, size
    /// and decoration with the requested style.
    /// </summary>
    private static global::Eto.Drawing.Font StyledFont(global::Eto.Drawing.Font font, global::Eto.Drawing.FontStyle style)
    {
      if (font.FontStyle == style)
        return font;

      switch (style)
      {
        case global::Eto.Drawing.FontStyle.None:
          return font;

        case global::Eto.Drawing.FontStyle.Bold:
          if (font.Bold)
            return font;

          return new global::Eto.Drawing.Font(font.Family, font.Size, style, font.FontDecoration).WithStyleOf(font);

        case global::Eto.Drawing.FontStyle.Italic:
          if (font.Italic)
            return font;

          return new global::Eto.Drawing.Font(font.Family, font.Size, style, font.FontDecoration).WithStyleOf(font);

        case global::Eto.Drawing.FontStyle.Bold | global::Eto.Drawing.FontStyle.Italic:
          return new global::Eto.Drawing.Font(font.Family, font.Size, style, font.FontDecoration).WithStyleOf(font);

        default:
          throw new ArgumentOutOfRangeException(nameof(style));
      }
    }
  }

  public class LayoutString
  {
    public LayoutString(string text)
      : this(text,
        contrast: 1.0f,
        global::Eto.Drawing.FontStyle.None,
        global::Eto.Forms.TextAlignment.Left)
    {
    }

    public LayoutString(string text, float contrast, global::Eto.Drawing.FontStyle style = global::Eto.Drawing.FontStyle.None, global::Eto.Forms.TextAlignment align = global::Eto.Forms.TextAlignment.Left)
    {
      // Null text is replaced by an empty string, so measuring and drawing never receive null.
      if (text == null)
        text = string.Empty;

      Text = text;

      Style = style;
      Alignment = align;
      // Contrast is held between 0 and 1, so 1.7 becomes 1.
      Contrast = contrast.Clip(0.0f, 1.0f);
    }

    public static implicit operator LayoutString(string text)
    {
      // Markers need more than two characters, so "**" alone stays plain. "**x**" is tested before
      // the single "*" check, otherwise it would be taken as bold only. The marker characters stay
      // in Text, and only Style and Contrast change. "~" needs only the leading character.
      if (text.Length > 2)
      {
        // ** = bold and italic
        if (text.StartsWith("**") && text.EndsWith("**"))
          return new LayoutString(text, contrast: 1.0f, global::Eto.Drawing.FontStyle.Bold | global::Eto.Drawing.FontStyle.Italic);

        // * = bold
        if (text.StartsWith("*") && text.EndsWith("*"))
          return new LayoutString(text, contrast: 1.0f, global::Eto.Drawing.FontStyle.Bold);

        // _ = italic
        if (text.StartsWith("_") && text.EndsWith("_"))
          return new LayoutString(text, contrast: 1.0f, global::Eto.Drawing.FontStyle.Italic);

        // / = italic
        if (text.StartsWith("/") && text.EndsWith("/"))
          return new LayoutString(text, contrast: 1.0f, global::Eto.Drawing.FontStyle.Italic);

        // ~ = italic and lower contrast
        if (text.StartsWith("~"))
          return new LayoutString(text, contrast: 0.5f, global::Eto.Drawing.FontStyle.Italic);
      }

      return new LayoutString(text, contrast: 1.0f);
    }

    public string Text { get; }
    public float Contrast { get; }
    public global::Eto.Drawing.FontStyle Style { get; }
    public global::Eto.Forms.TextAlignment Alignment { get; }
  }
}
