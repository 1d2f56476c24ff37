using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.UI;

/// <summary>
/// Represents a pair of lazy strings that can be rendered with various configurations.
/// Supports primary string, optional secondary string, and rendering on canvas drawing context.
/// </summary>
public sealed class LazyStrings
{
  /// <summary>
  /// Initializes a new instance with primary and optional secondary strings.
  /// </summary>
  /// <param name="primary">The primary lazy string to display.</param>
  /// <param name="secondary">Optional secondary string to display alongside the primary.</param>
  public LazyStrings(LazyString primary, LazyString? secondary = null)
  {
    Primary = primary ?? LazyString.Empty;
    Secondary = secondary;
  }

  /// <summary>
  /// Implicitly converts a string to a pair with only a primary string.
  /// </summary>
  public static implicit operator LazyStrings(string text) => new LazyStrings(text);

  /// <summary>
  /// Gets the primary lazy string.
  /// </summary>

  public LazyString Primary { get; }

  /// <summary>
  /// Gets the secondary lazy string, or null if only primary is displayed.
  /// </summary>
  public LazyString? Secondary { get; }

  private CachedTrimmedText? _cache1;
  private CachedTrimmedText? _cache2;

  /// <summary>
  /// Calculates the combined width needed to display the primary and optional secondary strings.
  /// </summary>
  /// <param name="font">The font used for measurement.</param>
  /// <returns>Total width required.</returns>
  public int Width(Font font)
  {
    int width = 0;
    // The +1 covers the truncation by the int cast, so the width never ends up short of the
    // measured text.
    width += (int)font.MeasureString(Primary.Display(out _)).Width + 1;

    if (Secondary != null)
    {
      // The secondary string's width and the gap are only counted when a secondary string exists.
      width += 5; // Padding between strings.
      width += (int)font.MeasureString(Secondary.Display(out _)).Width + 1;
    }

    return width;
  }

  /// <summary>
  /// Renders the primary and optional secondary strings using proper alignment and colors.
  /// </summary>
  /// <param name="context">Drawing context to render to.</param>
  /// <param name="font">Font to use for rendering.</param>
  /// <param name="bounds">Bounding rectangle for rendering.</param>
  /// <param name="primary">Brush for rendering the primary string.</param>
  /// <param name="secondary">Brush for rendering the secondary string.</param>
  public void Draw(Context context, Font font, RectangleF bounds, Brush primary, Brush secondary)
  {
    Draw(context, font, bounds, primary, secondary, out _, out _);
  }

  /// <summary>
  /// Renders the primary and optional secondary strings using proper alignment and colors.
  /// </summary>
  /// <param name="context">Drawing context to render to.</param>
  /// <param name="font">Font to use for rendering.</param>
  /// <param name="bounds">Bounding rectangle for rendering.</param>
  /// <param name="primary">Brush for rendering the primary string.</param>
  /// <param name="secondary">Brush for rendering the secondary string or null.</param>
  /// <param name="primaryBounds">Calculated bounds for the primary string (if needed for layout).</param>
  /// <param name="secondaryBounds">Calculated bounds for the secondary string (if needed for layout).</param>
  public void Draw(Context context, Font font, RectangleF bounds, Brush primary, Brush secondary,
    out RectangleF primaryBounds, out RectangleF secondaryBounds)
  {
    string text1 = string.Empty;
    string text2 = string.Empty;
    bool final1 = true;
    bool final2 = true;

    if (Primary != null)
      text1 = Primary.Display(out final1) ?? string.Empty;
    if (Secondary != null)
      text2 = Secondary.Display(out final2) ?? string.Empty;

    // The single & evaluates both flags without short-circuiting; with bools this gives the same
    // result as &&.
    if (final1 & final2)
    {
      // The caches are built once, from the first final texts, and reused on every later draw. If
      // the text changes later, the old cached metrics are still used.
      if (_cache1 == null)
      {
        _cache1 = new CachedTrimmedText(text1);
        _cache1.CreateOriginalMetrics(font);
        _cache2 = new CachedTrimmedText(text2);
        _cache2.CreateOriginalMetrics(font);
      }

      // _cache2 is always created together with _cache1, so it is non-null here.
      ResolveBounds(bounds, _cache1.OriginalSize.Width, _cache2!.OriginalSize.Width,
        out primaryBounds, out secondaryBounds);

      // The -1 and +1 arguments put the primary string on the left and the secondary on the right.
      _cache1.Draw(context.Graphics, primary, font, primaryBounds, -1, 0);
      _cache2.Draw(context.Graphics, secondary, font, secondaryBounds, +1, 0);
    }
    else
    {
      SizeF size1 = context.Graphics.MeasureString(font, text1);
      SizeF size2 = context.Graphics.MeasureString(font, text2);

      ResolveBounds(bounds, size1.Width, size2.Width, out primaryBounds, out secondaryBounds);

      FormattedTextWrapMode wrap = FormattedTextWrapMode.None;
      FormattedTextTrimming trim = FormattedTextTrimming.CharacterEllipsis;
      FormattedTextAlignment alignLeft = FormattedTextAlignment.Left;
      FormattedTextAlignment alignRight = FormattedTextAlignment.Right;

      // The text rectangle is grown by the vertical centring offset and 10 extra units at the
      // bottom, so the text is not clipped while it is drawn as a placeholder.
      float offset = 0.5f * (primaryBounds.Height - size1.Height);

      context.Graphics.DrawText(font, primary,
        primaryBounds.AdjustSides(0, -offset, 0, offset + 10), text1, wrap, alignLeft, trim);
      context.Graphics.DrawText(font, secondary,
        secondaryBounds.AdjustSides(0, -offset, 0, offset + 10), text2, wrap, alignRight, trim);

      // The canvas is invalidated on every placeholder draw, which keeps redrawing it so the dots
      // animate and the final text appears once ready.
      context.Invalidate();
    }
  }

  private void ResolveBounds(
    RectangleF bounds, float width1, float width2, out RectangleF primary, out RectangleF secondary)
  {
    // If either string measures zero, the other gets the whole bounds and the empty one gets a
    // zero-width box at the matching edge.
    if (width1 == 0)
    {
      if (width2 == 0)
      {
        primary = bounds;
        secondary = new RectangleF(bounds.Right, bounds.Y, width: 0, bounds.Height);
      }
      else
      {
        primary = new RectangleF(bounds.X, bounds.Y, width: 0, bounds.Height);
        secondary = bounds;
      }
    }
    else
    {
      if (width2 == 0)
      {
        primary = bounds;
        secondary = new RectangleF(bounds.Right, bounds.Y, width: 0, bounds.Height);
      }
      else
      {
        // Each string gets 3 units of padding once both strings are present.
        width1 += 3;
        width2 += 3;

        // When both fit, primary is placed at the left and secondary at the right, leaving any
        // spare width between them.
        if (width1 + width2 < bounds.Width)
        {
          primary = new RectangleF(bounds.Left, bounds.Y, width1, bounds.Height);
          secondary = new RectangleF(bounds.Right - width2, bounds.Y, width2, bounds.Height);
        }
        else
        {
          // When they do not fit, the split point starts at 66% of the width, then is clipped
          // between what the secondary string needs and what the primary string needs. For
          // example, with a width of 100 and widths of 80 and 50, the split lands at 50.
          float width3 = 0.66f * bounds.Width;
          width3 = width3.Clip(bounds.Width - width2, width1);
          bounds.SplitHorizontal(bounds.Left + width3, out primary, out secondary);
        }
      }
    }
  }
}
