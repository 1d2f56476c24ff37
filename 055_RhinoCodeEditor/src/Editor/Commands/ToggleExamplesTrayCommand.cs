/*
 * Binds the shared tray toggle behaviour to the Examples tray and adds only a localized title and
 * description.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.toggleExamplesTray")]
  internal sealed class ToggleExamplesTrayCommand : BrowserTrayToggleCommand
  {
    public ToggleExamplesTrayCommand() : base(Panels.BrowsersTray.Examples)
    {
      Title = Rhino.UI.Localization.LocalizeString("Toggle Examples Panel", 35);
      Description = Rhino.UI.Localization.LocalizeString("Toggle examples panel", 36);
    }
  }
}
