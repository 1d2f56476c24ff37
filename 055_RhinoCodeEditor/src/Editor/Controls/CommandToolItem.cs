/*
 * Wraps a command as a tool item that reports theme-scoped styling and refreshes its look through
 * the base theme update, without using the passed editor.
 */
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Commands;

namespace RhinoCodeEditor.Editor.Controls
{
  internal class CommandToolItem : RhinoCodeEditor.Controls.CommandToolItem, IStyledControl
  {
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;

    public CommandToolItem(BaseCommand command) : base(command) { }
    public virtual void UpdateStyle(RCE rce)
    {
      base.UpdateTheme();
    }
  }
}
