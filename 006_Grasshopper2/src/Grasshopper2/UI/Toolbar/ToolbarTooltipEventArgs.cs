using System;

using Eto.Drawing;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Toolbar;

namespace Grasshopper2.UI.Toolbar;

/// <summary>
/// Event data for a custom toolbar tooltip.
/// </summary>
public sealed class ToolbarTooltipEventArgs : EventArgs {
  /// <summary>
  /// Strings and Painter start null, so a handler that sets neither leaves the tooltip with no text
  /// and no painting area.
  /// </summary>
  public ToolbarTooltipEventArgs(BarItem item) {
    Item = item;
    // A zero size means no hint until a handler sets one next to Painter.
    PainterSize = default;
  }

  /// <summary>
  /// Gets the item receiving a tooltip.
  /// </summary>
  public BarItem Item { get; }

  /// <summary>
  /// A series of <see cref="LazyStrings"/> to serve as title, description, et cetera for
  /// the tooltip. If null, the tooltip will be omitted.
  /// </summary>
  public LazyStrings[] Strings { get; set; }

  /// <summary>
  /// A delegate to paint something declarative for the tooltip.
  /// If null, the painting area will be omitted.
  /// </summary>
  public Action<Context, Rectangle> Painter { get; set; }

  /// <summary>
  /// A two-dimensional size hint for the painter delegate.
  /// Any reasonably-sized level of height and width is fine.
  /// </summary>
  public Size PainterSize { get; set; }
}
