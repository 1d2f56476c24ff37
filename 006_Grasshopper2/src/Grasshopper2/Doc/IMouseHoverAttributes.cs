/*
 * Lets document attributes react to mouse hover, given control and content coordinates.
 */
using Eto.Drawing;

namespace Grasshopper2.Doc;

public interface IMouseHoverAttributes
{
  bool RespondToMouseHover(PointF controlPoint, PointF contentPoint);
}
