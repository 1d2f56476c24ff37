/*
 * Seven shade kinds; the three Selected members mirror the first three, followed by Tentative.
 */
using Eto.Drawing;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Skinning.Preference.ColourScheme;

namespace Grasshopper.UI.Skinning
{
  public enum ShadeKind
  {
    Normal,
    Hidden,
    Disabled,
    NormalSelected,
    HiddenSelected,
    DisabledSelected,
    Tentative,
  }
}
