/*
 * Opens the main editor's search-and-replace, bound to the UI modifier plus F. Execution awaits
 * the base command before moving keyboard focus into the search box. Focusing therefore waits
 * until the base task completes and is skipped if the base throws.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Eto.Forms;
using Eto.Drawing;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.findReplace")]
  public class SearchFindReplaceTextCommand<TEditor>:
    Rhino.Runtime.Code.Editor.Commands.SearchFindReplaceTextCommand<TEditor>
  where TEditor : IMainEditor
  {
    public Keys Shortcut { get; }
    public SearchFindReplaceTextCommand()
    {
      // The chord is kept in Shortcut and also wrapped in ShortKeys for the command's Keys.
      Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.F;
      Title = Localization.LocalizeString("Search and Replace", 824);
      Description = Localization.LocalizeString("Search for text and replace", 825);
      Keys = new ShortKeys(Shortcut, true);
    }

    public async override Task Execute(CancellationToken token)
    {
      await base.Execute(token);

      m_editor.FocusSearchBox();
      return;
    }

    protected override string GetErrorMessage() =>
      Localization.LocalizeString("Error Opening Search", 826);
  }
}
