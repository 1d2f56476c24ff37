/*
 * Tray toggle for the Project tray that also reacts to active project changes. Its UpdateState
 * keeps the base Highlighted result but replaces Enabled.
 */
using Eto.Forms;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.toggleProjectTray")]
  internal sealed class ToggleProjectTrayCommand : BrowserTrayToggleCommand
  {
    public override StateScope StateScope { get; protected set; } =
      StateScope.CurrentStateChange | StateScope.ActiveProjectChange | StateScope.ActiveBrowserChanged;

    public ToggleProjectTrayCommand() : base(Panels.BrowsersTray.Project)
    {
      Title = Rhino.UI.Localization.LocalizeString("Toggle Project Panel", 41);
      Description = Rhino.UI.Localization.LocalizeString("Toggle project panel", 42);
    }

    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);

      // Plain assignment drops the base no-code and tray checks, so the command is enabled exactly
      // when the active state has a project.
      Enabled = rce.ActiveState.HasProject;
    }
  }
}
