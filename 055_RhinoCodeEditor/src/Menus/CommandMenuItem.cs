using Eto.Forms;

using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Menus;

/// <summary>
/// Menu item of a legacy editor command: the item takes the command's text, tooltip, shortcut and
/// image, follows its enabled state and runs it when clicked.
/// </summary>
public class CommandMenuItem : ButtonMenuItem
{
  public CommandMenuItem(BaseCommand command) : base(command) { }
}
