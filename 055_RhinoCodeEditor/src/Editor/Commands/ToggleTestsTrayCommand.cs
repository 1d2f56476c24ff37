/*
 * Binds the shared tray toggle behaviour to the Tests tray, with a localized title and
 * description.
 */
using RhinoCodeEditor.Attributes;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.toggleTestsTray")]
  internal sealed class ToggleTestsTrayCommand : BrowserTrayToggleCommand
  {
    public ToggleTestsTrayCommand() : base(Panels.BrowsersTray.Tests)
    {
      Title = LOC.STR("Toggle Tests Panel");
      Description = LOC.STR("Toggle tests panel");
    }
  }
}
