/*
 * Grip shapes: None, Cross, and solid or open discs, diamonds and arrows.
 */
using Eto.Drawing;

namespace Grasshopper.UI.Graphing
{
  public enum GripShape
  {
    None,
    Cross,
    SolidDisc,
    OpenDisc,
    SolidDiamond,
    OpenDiamond,
    SolidArrow,
    OpenArrow,
  }
}
