/*
 * Flips search and replace between the active script alone and all open scripts, and highlights
 * the command while all scripts are searched.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;

using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.toggleActiveOnly", Keys.None, true, true)]
  internal sealed class SearchToggleActiveOnlyCommand: WithCodeCommand
  {
    public SearchToggleActiveOnlyCommand() {
      Title = Localization.LocalizeString("Toggle Search Active or All Scripts", 254);
      Description = Localization.LocalizeString("Toggle search and replace in active script or all open scripts", 257);
    }

    public override Task ExecuteWith(RCE rce) {
      var cur = rce.ActiveState.ActiveSearchCriteria;
      // The criteria may refuse the new value for the current term; then nothing is stored and an
      // error is shown.
      if (cur.TryWithActiveScriptOnly(!cur.IsActiveScriptOnly, out var criteria)) {
        rce.ActiveState.SetSearchCriteria(criteria);
        // The highlight is read back from the stored criteria, and it is lit when the search is
        // not limited to the active script.
        Highlighted = !rce.ActiveState.ActiveSearchCriteria.IsActiveScriptOnly;
      }
      else {
        rce.NotifyError(Localization.LocalizeString("Search Active is invalid for search term", 618));
      }
      return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce) {
      base.UpdateState(rce);
      // The |= forces the command on while code is being debugged, whatever the base decided, and
      // it never disables the command.
      Enabled |= EditorState.DebuggingCode == rce.ActiveState.CurrentState;
      Highlighted = !rce.ActiveState.ActiveSearchCriteria.IsActiveScriptOnly;
    }
  }
}
