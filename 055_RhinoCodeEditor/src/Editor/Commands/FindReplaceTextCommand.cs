/*
 * Opens the search tray with the active script's selected text as the term. The current case,
 * whole-word and active-only flags are kept, and the replacement text starts empty.
 */
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;
using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Aspects;

using Eto.Forms;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.findReplace", Keys.F, true, true)]
  internal sealed class FindReplaceTextCommand: WithCodeCommand
  {
    public FindReplaceTextCommand() {
      Title = Localization.LocalizeString("Search and Replace", 164);
      Description = Localization.LocalizeString("Search for text and replace", 165);
    }

    public override async Task ExecuteWith(RCE rce) {
      if(rce.GetModel().Codes.Current?.Code is { } code) {
        string selected = await rce.GetModel().Codes.GetSelected(code);
        bool state = selected.TryToRegex(out var regex);
        var cur = rce.ActiveState.ActiveSearchCriteria;
        // The selection is used as a regex only when regex mode is already on and the text
        // converts; otherwise it is passed as a plain string.
        var criteria = cur.IsRegex && state
          ? new SearchTrayCriteria(regex!, string.Empty, cur.IsCaseSensitive, cur.IsWholeWord, cur.IsActiveScriptOnly)
          : new SearchTrayCriteria(selected, string.Empty, cur.IsCaseSensitive, cur.IsWholeWord, cur.IsActiveScriptOnly);
        rce.ActiveState.SetSearchCriteria(criteria);
      }
      // This runs even with no active script, so the tray still opens, with the criteria left as
      // they were.
      rce.GetModel().CurrentBrowser = BrowserTray.Search;
      rce.GetModel().ShowBrowser = true;
    }
  }
}
