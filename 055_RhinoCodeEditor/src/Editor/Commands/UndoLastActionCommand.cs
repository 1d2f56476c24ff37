/*
 * Undoes the most recent editor-wide action and keeps the command's title and enabled state in
 * step with what is on the undo stack.
 */
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Attributes;

using Eto.Forms;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.undoLastAction", Keys.None, true, false)]
  internal sealed class UndoLastActionCommand: WithInitCommand
  {
    private static readonly string s_title = Localization.LocalizeString("Undo", 673);
    private static readonly string s_titleEx = Localization.LocalizeString("Undo {0}", 674);

    public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange | StateScope.ActionsChanged | StateScope.PreviewChanged;

    public UndoLastActionCommand() {
      Title = s_title;
      Description = Localization.LocalizeString("Undo last editor action", 675);
    }

    /// <summary>
    /// All work happens synchronously; the returned task is already complete.
    /// </summary>
    public override Task ExecuteWith(RCE rce) {
      rce.GetModel().Actions.UndoLast();
      return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce) {
      base.UpdateState(rce);
      // PeekUndo only looks at the top action without removing it; an empty stack yields the None
      // sentinel, which is compared by reference.
      var action = rce.GetModel().Actions.PeekUndo();
      if(ReferenceEquals(action, ActionIdentity.None)) {
        // With nothing to undo, the title carries the launch title, e.g. "Undo (X)" for launch
        // title X.
        Title = s_title + " (" + rce.LaunchOptions.Title + ")";
        // Enabled && false always evaluates to false, so the command is disabled.
        Enabled = Enabled && false;
      }
      else {
        // For a top action titled "Paste" this gives "Undo Paste"; the enabled state stays as
        // base.UpdateState left it.
        Title = string.Format(s_titleEx, action.Title);
        Enabled &= Enabled;
      }
    }
  }
}
