using Grasshopper.UI.Icon;

namespace Grasshopper.UI.Canvas
{
  /// <summary>
  /// Represents the contents or a modal icon.
  /// </summary>
  public class ModeIcon
  {
    /// <summary>
    /// Initialises a new modal icon
    /// </summary>
    public ModeIcon(IIcon icon, string name, string info)
    {
      // Null arguments are replaced, so Icon, Name and Info are never null.
      if (icon == null) icon = StandardIcons.Text("??", Vector.Kel.Make(SpecialColour.Error), 0.9f);
      if (name == null) name = string.Empty;
      if (info == null) info = string.Empty;

      Icon = icon;
      Name = name;
      Info = info;
    }

    /// <summary>
    /// Gets the icon that represents the contextual mode.
    /// </summary>
    public IIcon Icon { get;  }

    /// <summary>
    /// Gets the name of the contextual mode.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the informational text describing the contextual mode.
    /// </summary>
    public string Info { get; }
  }
}
