/*
 * Moves the search selection to the next match, starting from the active script's current position
 * when a script is open.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Text;
using Rhino.UI;

using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.findNext", Keys.F3, false, true)]
  internal sealed class FindNextMatchCommand: WithCodeCommand
  {
    public FindNextMatchCommand()
    {
      Title = Localization.LocalizeString("Find Next", 541);
      Description = Localization.LocalizeString("Find and focus editor on next match", 542);
    }

    public override async Task ExecuteWith(RCE rce) {
      // The script id and awaited position are passed so the search continues from there; without
      // an active script the parameterless SelectNext is used.
      if(rce.GetModel().Codes.Current?.Code is { } code)
        rce.Browser.Search.SelectNext(code.Id, await rce.GetModel().Codes.GetPosition(code));
      else
        rce.Browser.Search.SelectNext();
    }
  }
}
