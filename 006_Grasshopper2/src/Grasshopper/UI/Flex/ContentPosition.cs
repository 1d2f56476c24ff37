/*
 * Eleven targets for IFlexControl.Navigate: sides, corners, Centre, Fit and HundredPercent.
 */
using System.CodeDom;

namespace Grasshopper.UI.Flex
{
  public enum ContentPosition
  {
    Top,
    Bottom,
    Left,
    Right,
    Centre,
    Fit,
    HundredPercent,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
  }
}
