/*
 * Base for interactions that carry a name and an icon on top of the child-dispatching responsive
 * base. A missing Nomen becomes an obscure-ranked placeholder, and a missing icon becomes white
 * text made from the name's first two letters.
 */
using Eto.Drawing;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;

namespace Grasshopper2.UI.Flex;

public abstract class AbstractInteraction : AbstractResponsive, IInteraction
{
  protected AbstractInteraction(Nomen? nomen, IIcon? icon)
  {
    Nomen = nomen ?? new Nomen("Unnamed", "Unknown", string.Empty, string.Empty, 0, Rank.Obscure, null);
    
    // For example, the placeholder name Unnamed gives the icon text Un, while a name shorter than
    // two characters falls back to Xx.
    icon ??= Nomen.Name.Length >= 2
      ? StandardIcons.Text(Nomen.Name[..2], Colors.White, 0.5f)
      : StandardIcons.Text("Xx", Colors.White, 0.5f);
    Icon = icon;
  }

  public Nomen Nomen { get; }
  public IIcon Icon { get; }
  public bool HadEffect { get; protected set; }
}
