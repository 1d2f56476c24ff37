using Eto.Drawing;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Interface that allows <see cref="IAttributes"/> to respond to the user hovering the mouse over them.
  /// </summary>
  public interface IMouseDwellAttributes
  {
    /// <summary>
    /// Control and content points are the same hover position in control space and in canvas
    /// content space; returns whether the dwell was handled.
    /// </summary>
    bool RespondToMouseDwell(PointF controlPoint, PointF contentPoint);
  }
}
