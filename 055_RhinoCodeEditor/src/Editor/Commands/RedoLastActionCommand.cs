/*
 * Redoes the most recent editor-wide action and keeps the command's title and enabled state in
 * step with what is on the redo stack.
 */
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Attributes;
using Eto.Forms;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.redoLastAction", Keys.None, true, false)]
  internal sealed class RedoLastActionCommand: WithInitCommand
  {
    private static readonly string s_title = Localization.LocalizeString("Redo", 665);
    private static readonly string s_titleEx = Localization.LocalizeString("Redo {0}", 666);

    public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange | StateScope.ActionsChanged | StateScope.PreviewChanged;

    public RedoLastActionCommand() {
      Title = s_title;
      Description = Localization.LocalizeString("Redo last editor action", 667);
    }

    /// <summary>
    /// All work happens synchronously; the returned task is already complete.
    /// </summary>
    public override Task ExecuteWith(RCE rce) {
      rce.GetModel().Actions.RedoLast();
      return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce) {
      base.UpdateState(rce);
      // PeekRedo only looks at the next action without removing it; an empty stack yields the None
      // sentinel, which is compared by reference.
      var action = rce.GetModel().Actions.PeekRedo();
      if(ReferenceEquals(action, ActionIdentity.None)) {
        // With nothing to redo, the title carries the launch title, e.g. "Redo (X)" for launch
        // title X.
        Title = s_title + " (" + rce.LaunchOptions.Title + ")";
        // Enabled && false always evaluates to false, so the command is disabled.
        Enabled = Enabled && false;
      }
      else {
        // For a pending action titled "Paste" this gives "Redo Paste"; the enabled state stays as
        // base.UpdateState left it.
        Title = string.Format(s_titleEx, action.Title);
        Enabled &= Enabled;
      }
    }
  }
}
