/*
 * Rail drawing styles for a slider; None is zero, then Simple, Dashed, Etched.
 */
using Eto.Drawing;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;

namespace Grasshopper.UI.Slider
{
  public enum SliderRailDisplay
  {
    None,
    Simple,
    Dashed,
    Etched,
  }
}
