using Eto.Drawing;

namespace Grasshopper.Extensions
{
  /// <summary>
  /// Fixed-metric digit font drawn with pen strokes rather than a system font, so measurement and
  /// drawing share the same width and kerning tables.
  /// </summary>
  public static class PixelTextExtensionMethods
  {
    /// <summary>
    /// Find the horizontal kerning adjustment between a character
    /// and the character that precedes it.
    /// </summary>
    private static float PixelKerning(char a, char b)
    {
      // Pairs not listed here get no adjustment; the preceding character is '\0' for the first
      // glyph, so it never kerns.
      if (b == '7')
        if (a == '0' || a == '4' || a == '6')
          return -1.0f;

      // The full stop and comma tuck under the overhang of the digit before them, e.g. "7." loses
      // 2 pixels.
      if (b == '.' || b == ',')
      {
        if (a == '7' || a == '9')
          return -2.0f;

        if (a == '0' || a == '3' || a == '4' || a == '5' || a == '6' || a == '8')
          return -1.0f;
      }

      if (a == '-' || a == '+')
      {
        if (b == '1' || b == '2' || b == '7')
          return -1.0f;
      }

      return 0.0f;
    }

    /// <summary>
    /// Characters with no entry report a width of zero, and both the measuring and drawing loops
    /// skip them entirely, including any kerning.
    /// </summary>
    public static float PixelCharWidth(char a)
    {
      switch (a)
      {
        case '-':
          return 5.0f;
        case '+':
          return 6.0f;
        case '0':
          return 8.0f;
        case '1':
          return 4.0f;
        case '2':
          return 8.0f;
        case '3':
          return 7.0f;
        case '4':
          return 8.0f;
        case '5':
          return 7.0f;
        case '6':
          return 8.0f;
        case '7':
          return 7.0f;
        case '8':
          return 7.0f;
        case '9':
          return 8.0f;
        case '.':
          return 2.0f;
        case ' ':
          return 3.0f;
        default:
          return 0.0f; 
      }
    }

    /// <summary>
    /// Every glyph shares one line height, so the argument is ignored.
    /// </summary>
    public static float PixelCharHeight(char a)
    {
      return 12.0f;
    }

    /// <summary>
    /// Determine the pixel width of a given string.
    /// </summary>
    public static float PixelStringWidth(string text)
    {
      // A string of length N has N - 1 gaps between each character |c0c0c2|. 
      float width = -1;

      // p tracks the last glyph actually counted, not the last char in the string, so skipped
      // characters do not break a kerning pair.
      char p = '\0'; // null character is not a valid character for a string.

      foreach (char c in text)
      {
        float dx = PixelCharWidth(c);
        if (dx <= 0)
          continue;

        // Starting at -1 and adding 1 per glyph yields N - 1 single-pixel gaps; for "10" the width
        // is -1 + 1 + 4 + 1 + 8 = 13. An empty or all-unknown string measures -1.
        width++;

        width += PixelKerning(p, c);

        width += dx;
        p = c;
      }

      return width;
    }

    /// <summary>
    /// Find the expected bounding box of the given text.
    /// </summary>
    public static SizeF MeasurePixelText(this Graphics graphics, string text)
    {
      return new SizeF
      (
        // Widths are kerned, so we need to simulate that and find the final width of the string.
        PixelStringWidth(text),
        // Heights are consistant between all symbols for now.
        PixelCharHeight(' ')
      );
    }

    /// <summary>
    /// The anchor is the baseline-left corner: glyphs are drawn upwards from anchor.Y, and x starts
    /// one pixel left so the first gap cancels out, matching PixelStringWidth.
    /// </summary>
    public static void DrawPixelText(this Graphics graphics, string text, Color colour, PointF anchor)
    {
      // Width 2 with round caps and joins gives the strokes their pixel-block look; the pen is
      // disposed once the whole string is drawn.
      using (Pen pen = new Pen(colour, 2))
      {
        pen.LineCap = PenLineCap.Round;
        pen.LineJoin = PenLineJoin.Round;

        float x = anchor.X - 1;
        float y = anchor.Y;
        char p = '\0'; // null character is not a valid character for a string.

        foreach (char c in text)
        {
          float dx = PixelCharWidth(c);
          if (dx <= 0)
            continue;

          x += 1;

          // Kerning is applied before drawing so the glyph itself shifts, then the advance adds
          // its nominal width.
          x += PixelKerning(p, c);
          DrawPixelChar(graphics, c, pen, x, y);

          x += dx;
          p = c;
        }
      }
    }

    public static void DrawPixelChar(this Graphics graphics, char c, Pen edge, float x, float y)
    {
      // Routing relies on char classification: '+' is a symbol, '-', '.' and ',' are punctuation;
      // any other character draws nothing.
      if (char.IsDigit(c))
      {
        DrawPixelDigit(graphics, c, edge, x, y);
      }
      else if (char.IsSymbol(c) || char.IsPunctuation(c))
      {
        DrawPixelSymbol(graphics, c, edge, x, y);
      }
    }

    public static void DrawPixelSymbol(this Graphics graphics, char c, Pen edge, float x, float y)
    {
      switch (c)
      {
        // Size: 5x2, Offset: (1, 9)
        case '-':
          graphics.DrawLine(edge, x + 1, y - 6, x + 4, y - 6);
          break;
        // Size: 6x6, Offset: (1, 9)
        case '+':
          graphics.DrawLine(edge, x + 1, y - 6, x + 5, y - 6);
          graphics.DrawLine(edge, x + 3, y - 4, x + 3, y - 8);
          break;
        // Size: 2x2, Offset: (0, 11)
        case '.':
          // A near-zero radius circle stroked with the round 2-pixel pen renders as a single dot.
          graphics.DrawCircle(edge, new CircleF(x + 1, y - 1, 0.01f));
          break; 
        // Size: 3x3, Offset: (0, 12)
        case ',':
        // The comma has a width-less entry here and in PixelCharWidth, so it is neither drawn nor
        // advanced past.
        default:
          break;
      }
    }
    public static void DrawPixelDigit(this Graphics graphics, char c, Pen edge, float x, float y)
    {
      // Style notes:
      // 1. Numbers are 'mono-strike' so they appear to be the same on LED-like displays.
      // 2. An offset of (0, 11) is used.

      switch (c)
      {
        // Size: 7x6, Offset: (1, 8)
        case '0':
        {
          using (var path = new GraphicsPath())
          {
            path.AddArc(new RectangleF(x + 1, y - 7, 6, 6), 0, 180);
            path.AddLine(x + 1, y - 4, x + 1, y - 8);
            path.AddArc(new RectangleF(x + 1, y - 11, 6, 6), 180, 180);
            path.AddLine(x + 7, y - 8, x + 7, y - 4);

            graphics.DrawPath(edge, path);
          }
        }
        break;
        // Size: 2x8, Offset: (1, 9)
        case '1':
          graphics.DrawLines(edge,
            new PointF(x + 1, y - 9),
            new PointF(x + 3, y - 11),
            new PointF(x + 3, y - 1)
          );
          break;
        // Size: 6x8, Offset: (1, 8)
        case '2':
        {
          using (var path = new GraphicsPath())
          {
            // The sweep stops part-way round so the tail leaves from the arc's end point, which
            // the next line picks up through CurrentPoint.
            path.AddArc(new RectangleF(x + 1, y - 11, 6, 6), 180, 226.397f);
            path.AddLine(path.CurrentPoint, new PointF(x + 1, y - 1));
            path.AddLine(path.CurrentPoint, new PointF(x + 7, y - 1));

            graphics.DrawPath(edge, path);
          }
        }
        break;
        // Size: 5x5, Offset: (1, 7)
        case '3':
        {
          using (var path = new GraphicsPath())
          {
            // The two arcs share the point between them, forming the upper and lower bowls in one
            // continuous path.
            path.AddArc(new RectangleF(x + 1, y - 11, 5, 5), 180, 270);
            path.AddArc(new RectangleF(x + 1, y - 6, 5, 5), 270, 270);

            graphics.DrawPath(edge, path);
          }
        }
        break;
        // Size: 6x8, Offset: (1, 9)
        case '4':
          graphics.DrawLines(edge,
            new PointF(x + 6, y -  1),
            new PointF(x + 6, y - 11),
            new PointF(x + 1, y -  4),
            new PointF(x + 7, y -  4)
          );
          break;
        // Size: 6x8, Offset: (1, 9)
        case '5':
        {
          using (var path = new GraphicsPath())
          {
            path.AddLine(x + 5.5f, y - 11, x + 1, y - 11);
            path.AddLine(x + 1, y - 11, x + 1, y - 7);
            path.AddLine(x + 1, y - 7, x + 3, y - 7);
            path.AddArc(new RectangleF(x + 1, y - 7, 6, 6), 270, 225);

            graphics.DrawPath(edge, path);
          }
        }
        break;
        // Size: 7x7, Offset: (1, 7)
        case '6':
          graphics.DrawEllipse(edge, new RectangleF(x + 1, y - 7, 6, 6));
          // The stem endpoint is set to meet the circle's left side so the stroke joins the bowl
          // without a visible gap.
          graphics.DrawLine(edge, x + 5, y - 11, x + 1.5f, y - 5.65f);
          break;
        // Size: 6x8, Offset: (1, 9)
        case '7':
          graphics.DrawLines(edge,
            new PointF(x + 1, y - 11),
            new PointF(x + 6, y - 11),
            new PointF(x + 2, y -  1)
          );
          break;
        // Size: 4x8, Offset: (1, 6)
        case '8':
          graphics.DrawCircle(edge, new CircleF(x + 3.5f, y - 8.5f, 2.25f));
          graphics.DrawCircle(edge, new CircleF(x + 3.5f, y - 3.75f, 2.75f));
          break;
        // Size: 7x7, Offset: (1, 7)
        case '9':
          graphics.DrawEllipse(edge, new RectangleF(x + 1, y - 11, 6, 6));
          // Mirror of the '6' stem, ending on the right side of the upper circle.
          graphics.DrawLine(edge, x + 3, y - 1, x + 6.51f, y - 6.36f);
          break;
        default:
          break;
      }
    }
  }
}
