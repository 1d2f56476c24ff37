/*
 * Stacks lines of text vertically, each with its own font style, alignment and contrast.
 * MeasureSize and Render walk the same list and derive the same per-line font, so the measured
 * block matches what is drawn: its width is the widest line and its height the sum of the line
 * heights. LayoutString can be made from a plain string, with the style picked from marker
 * characters around it.
 */
using System;
using System.Collections.Generic;

using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;

namespace Grasshopper.UI
{
  public class StringLayout
  {
    #region members

    private readonly List<LayoutString> _strings = new List<LayoutString>();

    #endregion

    #region properties

    public int Count => _strings.Count;

    #endregion

    public void Add(LayoutString entry)
    {
      if (entry == null)
      {
        throw new ArgumentNullException(nameof(entry));
      }

      _strings.Add(entry);
    }

    public SizeF MeasureSize(Font font)
    {
      var width = 0.0f;
      var height = 0.0f;

      for (int i = 0; i < _strings.Count; i++)
      {
        var entry = _strings[i];

        // Uses the same StyledFont derivation as Render, so measurement and drawing agree.
        var size = StyledFont(font, entry.Style).MeasureString(entry.Text);

        width = Math.Max(width, size.Width);
        height += size.Height;
      }

      return new SizeF(width, height);
    }
    public void Render(Context context, Font font, RectangleF frame, Color background)
    {
      var y = frame.Top;

      for (int i = 0; i < _strings.Count; i++)
      {
        var entry = _strings[i];

        var font1 = StyledFont(font, entry.Style);
        var size1 = font1.MeasureString(entry.Text);
        // The text colour comes from the background and the entry's contrast factor, which is 0 to
        // 1.
        var c = background.Contrast(entry.Contrast);

        switch (entry.Alignment)
        {
          case TextAlignment.Left:
            context.Graphics.DrawText(font1, c, new PointF(frame.X, y), entry.Text);
            break;

          case TextAlignment.Center:
            // Centring uses half the spare width. Text wider than the frame gets a negative offset
            // and starts left of the frame.
            var x = 0.5f * (frame.Width - size1.Width);
            context.Graphics.DrawText(font1, c, new PointF(frame.X + x, y), entry.Text);
            break;

          case TextAlignment.Right:
            var x1 = (frame.Width - size1.Width);
            context.Graphics.DrawText(font1, c, new PointF(frame.X + x1, y), entry.Text);
            break;

          default:
            throw new ArgumentOutOfRangeException(entry.Alignment.ToString());
        }

        // Each line sits directly below the previous one, with no extra spacing.
        y += size1.Height;
      }
    }

    /// <summary>
    /// Returns the given font when it already has the requested style or when None is asked for.
    /// Otherwise it builds a new Font with the same family, size and decoration. A font that is
    /// already bold is returned as is for Bold, even if it is also italic.
    /// </summary>
    private static Font StyledFont(Font font, FontStyle style)
    {
      if (font.FontStyle == style)
      {
        return font;
      }

      switch (style)
      {
        case FontStyle.None:
          return font;

        case FontStyle.Bold:
          if (font.Bold)
          {
            return font;
          }
          return new Font(font.Family, font.Size, style, font.FontDecoration);

        case FontStyle.Italic:
          if (font.Italic)
          {
            return font;
          }
          return new Font(font.Family, font.Size, style, font.FontDecoration);

        // The combined style always builds a new font unless the exact-match check above caught
        // it.
        case FontStyle.Bold | FontStyle.Italic:
          return new Font(font.Family, font.Size, style, font.FontDecoration);

        default:
          throw new ArgumentOutOfRangeException(nameof(style));
      }
    }
  }

  public class LayoutString
  {
    #region constructors

    public LayoutString(string text)
      : this(text, 1.0f, FontStyle.None, TextAlignment.Left)
    {
    }
    public LayoutString(string text, float contrast,
      FontStyle style = FontStyle.None, TextAlignment align = TextAlignment.Left)
    {
      if (text == null)
      {
        text = String.Empty;
      }

      Text = text;
      Style = style;
      Alignment = align;

      Contrast = contrast.Clip(0.0f, 1.0f);
    }

    #endregion

    #region operators

    /// <summary>
    /// The markers stay in Text; only the style and contrast are chosen. The checks run in order,
    /// so "**x**" matches the double-star rule before the single-star one. Strings of two
    /// characters or fewer get the defaults. A leading "~" alone gives italic at half contrast.
    /// </summary>
    public static implicit operator LayoutString(string text)
    {
      if (text.Length > 2)
      {
        if (text.StartsWith("**") && text.EndsWith("**"))
        {
          return new LayoutString(text, 1.0f,
            FontStyle.Bold | FontStyle.Italic);
        }

        if (text.StartsWith("*") && text.EndsWith("*"))
        {
          return new LayoutString(text, 1.0f,
            FontStyle.Bold);
        }

        if (text.StartsWith("_") && text.EndsWith("_"))
        {
          return new LayoutString(text, 1.0f,
            FontStyle.Italic);
        }

        if (text.StartsWith("/") && text.EndsWith("/"))
        {
          return new LayoutString(text, 1.0f,
            FontStyle.Italic);
        }

        if (text.StartsWith("~"))
        {
          return new LayoutString(text, 0.5f,
            FontStyle.Italic);
        }
      }

      return new LayoutString(text);
    }

    #endregion

    #region properties

    public string Text { get; }
    public float Contrast { get; }
    public FontStyle Style { get; }
    public TextAlignment Alignment { get; }

    #endregion
  }
}
