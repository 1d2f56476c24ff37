/*
 * Wraps an editor command as a menu item that takes part in theme styling, so every style update
 * pushed to it repaints it from the current theme.
 */
using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.Runtime.Code.Editor;

using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Editor.Menus;

class CommandMenuItem : RhinoCodeEditor.Menus.CommandMenuItem, IStyledControl
{
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;

    public CommandMenuItem(Editor.Commands.BaseCommand command) : base(command) { }

    public void UpdateStyle(RCE rce) => UpdateTheme();
}
