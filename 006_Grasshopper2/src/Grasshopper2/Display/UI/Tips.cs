using Grasshopper2.Display;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Display.UI
{
  /// <summary>
  /// Tooltips displayed within a <see cref="Composer"/> control.
  /// </summary>
  internal enum Tips
  {
    /// <summary>
    /// None means no tooltip is shown.
    /// </summary>
    None,
    StandardColumn,
    SelectedColumn,
    CategoryColumn,
    PointColour,
    PointRadius,
    ActiveProperty,
    InactiveProperty
  }
}
