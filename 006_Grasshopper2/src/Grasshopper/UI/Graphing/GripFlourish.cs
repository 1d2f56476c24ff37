/*
 * Flags for grip flourishes: the axis bits are 1 and 2, and the parent-relative ones are bits 7 to
 * 11, values 128 to 2048.
 */
using Eto.Drawing;
using System;
using System.Runtime.CompilerServices;
using Grasshopper.UI.Flex;
using Grasshopper.Types.Colour;
using Grasshopper.Undo;
using Grasshopper.UI.ColourPicker.Models;
using Grasshopper.UI.Icon;

namespace Grasshopper.UI.Graphing
{
  [Flags]
  public enum GripFlourish
  {
    None = 0,
    VerticalAxis = 1,
    HorizontalAxis = 2,
    LineFromParent = 1 << 7,
    BoxFromParent = 1 << 8,
    BoxAroundParent = 1 << 9,
    CircleFromParent = 1 << 10,
    CircleAroundParent = 1 << 11
  }
}
