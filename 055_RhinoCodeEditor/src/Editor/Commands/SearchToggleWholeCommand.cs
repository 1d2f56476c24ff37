/*
 * Toggles whole-word matching in the search criteria and keeps the command's highlight equal to
 * the stored whole-word flag.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;

using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.toggleWholeWord", Keys.None, true, true)]
  internal sealed class SearchToggleWholeCommand: WithCodeCommand
  {
    public SearchToggleWholeCommand() {
      Title = Localization.LocalizeString("Toggle Match Whole Word (Search Panel)", 258);
      Description = Localization.LocalizeString("Toggle matching whole word in search panel", 273);
    }

    public override Task ExecuteWith(RCE rce) {
      var cur = rce.ActiveState.ActiveSearchCriteria;
      // The criteria may refuse whole-word mode for the current term; then the old criteria remain
      // and an error is reported.
      if (cur.TryWithWholeWord(!cur.IsWholeWord, out var criteria)) {
        rce.ActiveState.SetSearchCriteria(criteria);
        // The highlight is taken from the stored criteria after the update, not from the requested
        // value.
        Highlighted = rce.ActiveState.ActiveSearchCriteria.IsWholeWord;
      }
      else {
        rce.NotifyError(Localization.LocalizeString("Whole Word is invalid for search term", 726));
      }
      return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce) {
      base.UpdateState(rce);
      // The |= turns the command on during debugging regardless of the base, and never turns it
      // off.
      Enabled |= EditorState.DebuggingCode == rce.ActiveState.CurrentState;
      Highlighted = rce.ActiveState.ActiveSearchCriteria.IsWholeWord;
    }
  }
}
