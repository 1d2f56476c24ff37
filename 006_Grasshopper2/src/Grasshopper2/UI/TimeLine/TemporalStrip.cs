using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.TimeLine;

/// <summary>
/// An environment in which one part of a <see cref="DateTime"/> can be displayed.
/// </summary>
/// <remarks>
/// Typically, panning is achieved by clicking on a <see cref="TemporalStrip"/>
/// and dragging left/right, and scrolling is achieved by dragging up/down.
/// </remarks>
public abstract class TemporalStrip {
  /// <summary>
  /// Spacing is the widest competing label plus this gap in pixels, which sets the scale of each
  /// strip.
  /// </summary>
  private const int LabelGap = 16;

  private Font _font;

  /// <summary>
  /// The number of ticks per pixel.
  /// </summary>
  /// <remarks>
  /// This is used to determine:
  /// <list type="bullet">
  /// <item><description>The closest visible items to <see cref="TemporalPicker.Date"/>.</description></item>
  /// <item><description>The number of neighbors to seek.</description></item>
  /// <item><description>The location of items in the strip.</description></item>
  /// </list>.
  /// </remarks>
  internal abstract TimeSpan TimePerPixel { get; }

  /// <summary>
  /// Labels measured to find the widest one a strip may show; they drive Spacing and so
  /// TimePerPixel.
  /// </summary>
  protected abstract IEnumerable<string> CompetingLabels { get; }

  internal abstract IEnumerable<StripItem> GetVisibleItems(DateTime current);

  protected TemporalStrip(TemporalGranularity granularity, Font font = null) {
    Granularity = granularity;
    Font = font ?? StandardFonts.Sans(FontSize.Normal, FontStyle.None);
  }

  public TemporalGranularity Granularity { get; }

  /// <summary>
  /// Gets or sets the font in which the labels will be drawn.
  /// </summary>
  public Font Font {
    get => _font;
    set {
      // Spacing is updated only when the font actually changes; CompetingLabels must be usable
      // during the base constructor, since setting Font here calls it.
      if (_font != value) {
        _font = value;
        UpdateSpacing();
      }
    }
  }

  internal RectangleF Bounds { get; set; }

  internal int Spacing { get; private set; }

  protected void UpdateSpacing() {
    var font = Font;
    var width = 0f;
    foreach (var expr in CompetingLabels) {
      var size = font.MeasureString(expr);
      width = Math.Max(width, size.Width);
    }

    width = (float)Math.Ceiling(width);

    int cellWidth = (int)Math.Ceiling(width);
    // A widest label of 40.2 pixels is rounded up to 41, giving a Spacing of 57.
    Spacing = cellWidth + LabelGap;
  }
}
