/*
 * Toggles case-sensitive matching in the search criteria and keeps the command's highlight equal
 * to the stored case flag.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;

using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.toggleMatchCase", Keys.None, true, true)]
  internal sealed class SearchToggleMatchCaseCommand: WithCodeCommand
  {
    public SearchToggleMatchCaseCommand() {
      Title = Localization.LocalizeString("Toggle Match Case (Search Panel)", 381);
      Description = Localization.LocalizeString("Toggle matching case in search panel", 417);
    }

    public override Task ExecuteWith(RCE rce) {
      var cur = rce.ActiveState.ActiveSearchCriteria;
      // The criteria may reject the flipped value for the current term; then the old criteria stay
      // and an error is reported.
      if (cur.TryWithCaseSensitive(!cur.IsCaseSensitive, out var criteria)) {
        rce.ActiveState.SetSearchCriteria(criteria);
        // The flag is read back after storing, so the highlight reflects what was actually
        // applied.
        Highlighted = rce.ActiveState.ActiveSearchCriteria.IsCaseSensitive;
      }
      else {
        rce.NotifyError(Localization.LocalizeString("Match Case is invalid for search term", 653));
      }
      return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce) {
      base.UpdateState(rce);
      // The |= keeps the command enabled during debugging even if the base disabled it; otherwise
      // the base result stands.
      Enabled |= EditorState.DebuggingCode == rce.ActiveState.CurrentState;
      Highlighted = rce.ActiveState.ActiveSearchCriteria.IsCaseSensitive;
    }
  }
}
