/*
 * Redoes the latest action of the active script only, found by the script's id. UpdateState peeks
 * that script's redo stack and labels the command with both the action and script titles. With no
 * active script, both methods do nothing beyond the base update.
 */
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Attributes;

using Eto.Forms;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.redoLastCodeAction", Keys.None, true, false)]
  internal sealed class RedoLastCodeActionCommand: WithInitCommand
  {
    private static readonly string s_title = Localization.LocalizeString("Redo", 668);
    private static readonly string s_desc = Localization.LocalizeString("Redo last action", 669);
    private static readonly string s_titleEx = Localization.LocalizeString("Redo {0} ({1})", 670);
    private static readonly string s_descEx = Localization.LocalizeString("Redo last action for script ({0})", 671);

    public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange | StateScope.ActionsChanged | StateScope.PreviewChanged;

    public RedoLastCodeActionCommand() {
      Title = s_title;
      Description = Localization.LocalizeString("Redo last action", 672);
    }

    public override Task ExecuteWith(RCE rce) {
      // Without an active script the command completes without doing anything.
      if(rce.GetModel().Codes.Current?.Code is { } code)
        rce.GetModel().Actions.RedoLast(code.Id);
      return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce) {
      base.UpdateState(rce);
      // An early return here leaves title, description and enabled state as base.UpdateState or
      // the previous update set them.
      if (rce.GetModel().Codes.Current?.Code is not { } code)
        return;
      // Peeks only this script's redo stack, so another script's pending redo does not enable the
      // command.
      var action = rce.GetModel().Actions.PeekRedo(code.Id);
      if(ReferenceEquals(action, ActionIdentity.None)) {
        Title = s_title;
        Description = s_desc;
        // No action for this script: generic texts are restored and the command is disabled.
        Enabled = Enabled && false;
      }
      else {
        // For an action "Paste" in a script titled "main.py", the title becomes "Redo Paste
        // (main.py)" and the description "Redo last action for script (main.py)".
        Title = string.Format(s_titleEx, action.Title, code.Title);
        Description = string.Format(s_descEx, code.Title);
        Enabled &= Enabled;
      }
    }
  }
}
