/*
 * Wire kinds for skinning: Null is zero, then Item, Twig and Tree, followed by Disabled and
 * Tentative.
 */
using Eto.Drawing;
using Grasshopper.Data.Access;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Skinning.Preference.ColourScheme;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Primitives;
using Point = Grasshopper.UI.Text.Point;
using Grasshopper.Types.Primitive;
using Grasshopper.Types.Linguistic;

namespace Grasshopper.UI.Skinning
{
  public enum WireKind
  {
    Null,
    Item,
    Twig,
    Tree,
    Disabled,
    Tentative,
  }
}
