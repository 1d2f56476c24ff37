/*
 * Which side of an object a plug sits on: Input, which is zero, or Output.
 */
using Grasshopper.Types.Colour;
using Grasshopper.Types.Primitive;

using Grasshopper.UI.Skinning;

using Point = Grasshopper.UI.Text.Point;
using Eto.Drawing;
using Grasshopper.UI.Skinning.Preference.ColourScheme;

namespace Grasshopper.UI.Primitives
{
  public enum PlugSide
  {
    Input,
    Output
  }
}
