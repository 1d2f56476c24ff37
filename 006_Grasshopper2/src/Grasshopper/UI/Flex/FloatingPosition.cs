/*
 * Where a floating element sits: Anchored, which is the zero default, or one of four corners.
 */
using Grasshopper.UI.Animation;
using Eto.Drawing;
using Grasshopper.UI.Primitives;
using Grasshopper.Expressions;
using Rhino.Runtime;
using Eto.Forms;
using Rhino.UI;

namespace Grasshopper.UI.Flex
{
  public enum FloatingPosition
  {
    Anchored,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
  }
}
