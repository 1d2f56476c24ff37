/*
 * Draws one line of text in a rectangle, cutting it short with an ellipsis when it is too wide and
 * drawing a leading index prefix at half opacity. Draw recomputes the full and trimmed sizes only
 * when the frame width or font differs from the previous call. The prefix position is found once,
 * in the constructor.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;

namespace Eto.Drawing;

public class CachedTrimmedText
{
  /// <summary>
  /// Position of the index separator in OriginalText, or -1 when there is no valid prefix;
  /// characters up to and including it are drawn dimmed.
  /// </summary>
  private readonly int _index;

  public CachedTrimmedText(string original)
  {
    OriginalText = original ?? string.Empty;
    OriginalSize = new SizeF(float.NaN, float.NaN);

    TrimmedText = string.Empty;
    TrimmedSize = new SizeF(float.NaN, float.NaN);
    CachedWidth = float.NaN;
    CachedFont = null;

    _index = FindIndex(OriginalText);
    return;

    // Accepts optional whitespace, then digits or one skip symbol, then the separator, which must
    // end the text or be followed by a space. State 1 is whitespace, 2 digits and 3 skip symbol;
    // characters of no listed kind leave the state unchanged. Two spaces, the digits 12 and then
    // the separator give 4.
    static int FindIndex(string text)
    {
      var state = 0;
      for (var i = 0; i < text.Length; ++i)
      {
        var glyph = text[i];
        if (char.IsWhiteSpace(glyph))
        {
          if (state > 1) { return -1; }
          state = 1;
          continue;
        }

        if (char.IsDigit(glyph))
        {
          if (state > 2) { return -1; }
          state = 2;
          continue;
        }

        if (glyph == AbstractParameter.IndexSkipSymbol)
        {
          if (state > 1) { return -1; }
          state = 3;
          continue;
        }

        if (glyph == AbstractParameter.IndexSeparator)
        {
          if (state is (2 or 3))
          {
            state = 4;
            if (i < text.Length - 1 && text[i + 1] != ' ') { return -1; }
            return i;
          }

          return -1;
        }
      }

      return -1;
    }
  }

  public string OriginalText { get; }

  public SizeF OriginalSize { get; private set; }
  private string TrimmedText { get; set; }
  private SizeF TrimmedSize { get; set; }
  private float CachedWidth { get; set; }
  private Font? CachedFont { get; set; }

  public void CreateOriginalMetrics(Font font)
  {
    OriginalSize = font.MeasureString(OriginalText);
  }

  private void EnsureOriginalMetrics()
  {
    if (!float.IsNaN(OriginalSize.Width)) { return; }
    CreateOriginalMetrics(CachedFont!);
  }

  private void CacheTrimmedMetrics(Graphics graphics)
  {
    TrimmedText = OriginalText;
    TrimmedSize = OriginalSize;

    // Text no wider than the frame stays whole; because the test is negated, it also stays whole
    // when either width is NaN.
    if (!(OriginalSize.Width > CachedWidth))
    {
      return;
    }

    var desired = 0f;
    var ellipsis = graphics.MeasureString(CachedFont!, "…").Width;

    // Widths accumulate per character until the text plus the ellipsis would reach the frame
    // width. With a 50 frame, a 6 ellipsis and 10 per character, the fifth character brings the
    // total to 56, so four characters and the ellipsis are kept.
    for (var i = 0; i < OriginalText.Length; ++i)
    {
      desired += graphics.MeasureString(CachedFont!, OriginalText[i].ToString()).Width;
      if (!(desired + ellipsis >= CachedWidth))
      {
        continue;
      }

      TrimmedText = OriginalText.Substring(0, i) + '…';
      TrimmedSize = graphics.MeasureString(CachedFont!, TrimmedText);
      return;
    }
  }

  public void Draw(Graphics graphics, Brush fill, Font font, RectangleF frame, int horizontal, int vertical)
  {
    // The first call always enters here, since CachedFont starts null. A new font clears
    // OriginalSize so that it is measured again; a width change alone reuses the old measurement.
    if (frame.Width != CachedWidth || font != CachedFont)
    {
      TrimmedText = OriginalText;
      TrimmedSize = OriginalSize;

      if (font != CachedFont) { OriginalSize = new SizeF(float.NaN, float.NaN); }
      CachedFont = font;
      CachedWidth = frame.Width;

      EnsureOriginalMetrics();
      CacheTrimmedMetrics(graphics);
    }

    float dx = 0, dy = 0;

    // Negative values align left (or top), zero centres and positive values align right (or
    // bottom).
    if (horizontal == 0)
    {
      dx = 0.5f * (frame.Width - TrimmedSize.Width);
    }

    else if (horizontal > 0)
    {
      dx = 1.0f * (frame.Width - TrimmedSize.Width);
    }

    if (vertical == 0)
    {
      dy = 0.5f * (frame.Height - TrimmedSize.Height);
    }

    else if (vertical > 0)
    {
      dy = 1.0f * (frame.Height - TrimmedSize.Height);
    }

    // With no prefix, or with a prefix that trimming cut away, the text is drawn in one pass.
    if (_index < 0 || _index >= TrimmedText.Length)
    {
      graphics.DrawText(font, fill, new PointF(frame.X + dx, frame.Y + dy), TrimmedText);
      return;
    }

    var index = TrimmedText.Substring(0, _index + 1);
    var remainder = TrimmedText.Substring(_index + 1);

    var pt = new PointF(frame.X + dx, frame.Y + dy);
    if (fill is SolidBrush solid)
    {
      using var brush = new SolidBrush(solid.Color.WithA(solid.Color.A * 0.5f));
      graphics.DrawText(font, brush, pt, index);
    }

    else
    {
      graphics.DrawText(font, fill, pt, index);
    }


    // The remainder starts where the dimmed prefix ends.
    pt.X += font.MeasureString(index).Width;
    graphics.DrawText(font, fill, pt, remainder);
  }
}
