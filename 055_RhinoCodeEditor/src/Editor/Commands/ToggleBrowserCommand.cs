/*
 * Flips the layout option that shows or hides the browser side panel and leaves the active tray
 * unchanged. The button is highlighted while the browser is shown. It is disabled while the editor
 * has no code and enabled in every other state.
 */
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.toggleBrowser", Keys.Application | Keys.B)]
  internal sealed class ToggleBrowserCommand : BaseCommand
  {
    public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.LayoutOptions;

    public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange;

    public ToggleBrowserCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Toggle Browser", 120);
      Description = Rhino.UI.Localization.LocalizeString("Toggle browser side panel", 121);
    }

    public override Task ExecuteWith(RCE rce)
    {
      // Unlike the tray toggles, only the visibility flag changes here, never which tray is
      // active.
      rce.ActiveOptions.ShowBrowser = !rce.ActiveOptions.ShowBrowser;
      return Task.CompletedTask;
    }

    public override void UpdateOptions(RCE rce)
    {
      Highlighted = rce.ActiveOptions.ShowBrowser;
    }

    public override void UpdateState(RCE rce)
    {
      var state = rce.ActiveState;

      if (state.CurrentState == RCEState.NoCode)
      {
        Enabled = false;
        return;
      }

      Enabled = true;
    }
  }
}
