/*
 * Tray toggle for the Explorer tray that is further disabled when the editor was launched
 * embedded.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.toggleExplorerTray")]
  internal sealed class ToggleExplorerTrayCommand : BrowserTrayToggleCommand
  {
    public ToggleExplorerTrayCommand() : base(Panels.BrowsersTray.Explorer)
    {
      Title = Rhino.UI.Localization.LocalizeString("Toggle Explorer Panel", 37);
      Description = Rhino.UI.Localization.LocalizeString("Toggle explorer panel", 38);
    }

    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);

      // The &= keeps the base checks for the no-code state and for whether the tray can be
      // activated.
      Enabled &= !rce.LaunchOptions.Embedded;
    }
  }
}
