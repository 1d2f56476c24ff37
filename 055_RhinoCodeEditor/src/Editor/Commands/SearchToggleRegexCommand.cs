/*
 * Toggles regular-expression matching in the search criteria. If the current term cannot be used
 * that way, the search panel shows its error state and a notification is raised.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;

using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.toggleRegex", Keys.None, true, true)]
  internal sealed class SearchToggleRegexCommand: WithCodeCommand
  {
    public SearchToggleRegexCommand() {
      Title = Localization.LocalizeString("Toggle Regular Expressions (Search Panel)", 419);
      Description = Localization.LocalizeString("Toggle using regular expressions in search panel", 420);
    }

    public override Task ExecuteWith(RCE rce) {
      var cur = rce.ActiveState.ActiveSearchCriteria;
      // The switch can fail when the term does not fit the requested mode, for example text that
      // is not a valid pattern; then nothing is stored.
      if (cur.TryWithRegex(!cur.IsRegex, out var criteria)) {
        rce.ActiveState.SetSearchCriteria(criteria);
        Highlighted = rce.ActiveState.ActiveSearchCriteria.IsRegex;
      }
      else {
        // The panel is marked as well as notified, so the error is visible where the term is
        // typed.
        rce.Browser.Search.ShowError();
        rce.NotifyError(Localization.LocalizeString("Regular Expression is invalid for search term", 654));
      }
      return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce) {
      base.UpdateState(rce);
      // The |= forces enabled while debugging and otherwise keeps the base result.
      Enabled |= EditorState.DebuggingCode == rce.ActiveState.CurrentState;
      Highlighted = rce.ActiveState.ActiveSearchCriteria.IsRegex;
    }
  }
}
