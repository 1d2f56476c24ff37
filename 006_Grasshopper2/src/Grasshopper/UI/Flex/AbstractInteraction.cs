using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Vector;

namespace Grasshopper.UI.Flex
{
  /// <summary>
  /// Represents a user's use of a control. Each user action is atomic, but a single
  /// action can combine large sequences of child activities. All interactions are also IResponsive.
  /// </summary>
  public abstract class AbstractInteraction : AbstractResponsive, IInteraction
  {
    protected AbstractInteraction(Nomen nomen, IIcon icon)
    {
      // A missing name falls back to a placeholder, so Nomen is never null.
      if (nomen == null)
        nomen = new Nomen("Unnamed", "Unknown", string.Empty, string.Empty, 0, Rank.Obscure);

      Nomen = nomen;

      if (icon == null)
      {
        // With no icon supplied, the first two letters of the name are shown. Names shorter than
        // two characters get a fixed "Xx" text icon.
        if (Nomen.Name.Length >= 2)
          icon = StandardIcons.Text(Nomen.Name.Substring(0, 2), Colors.White);
        else
          icon = StandardIcons.Text("Xx", Colors.White);
      }
        

      Icon = icon;

    }

    /// <summary>
    /// Common name of interaction.
    /// </summary>
    public Nomen Nomen { get; }

    /// <summary>
    /// Associated icon.
    /// </summary>
    public IIcon Icon { get; }

    /// <summary>
    /// Indicates whether an interaction had an effect or not.
    /// </summary>
    public bool HadEffect { get; protected set; }
  }
}
