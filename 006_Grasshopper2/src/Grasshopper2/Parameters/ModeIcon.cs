/*
 * Holds an icon with its name and description; null arguments become an error-coloured "??" text
 * icon or empty strings, so no property is null.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Parameters
{
  public class ModeIcon
  {
    public ModeIcon(IIcon icon, string name, string info)
    {
      icon ??= StandardIcons.Text("??", UI.Icon.Vector.Kel.Make(SpecialColour.Error), 0.9f);
      name ??= string.Empty;
      info ??= string.Empty;

      Icon = icon; Name = name; Info = info;
    }
    
    
    public IIcon Icon { get; }
    public string Name { get; }
    public string Info { get; }
  }
}
