/*
 * Opens search for the selected text, either in the browser's search tray or in the search bar,
 * and exposes the platform modifier plus F as its shortcut. SetSearchTerm compares the incoming
 * selection with the current search term to decide whether to toggle the bar or to load a new
 * term.
 */
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands

{
  [CommandIdentity("editor.findReplace")]
  public class SearchBarFindReplaceTextCommand : SearchFindReplaceTextCommand<IMiniEditor>, IKeyboardCommand
  {
    public SearchBarFindReplaceTextCommand()
    {
      Title = Localization.LocalizeString(
                "Search and Replace",
                874);
      Description = Localization.LocalizeString(
                "Search for text and replace",
                875);
    }

    /// <inheritdoc />
    protected override async Task SetSearchTerm(string? selected)
    {
      // Same term again: with the browser shown, switch to its search tray; otherwise clear the
      // search and flip the bar's visibility, so a repeat call closes an open bar. Two null terms
      // also count as equal.
      if (string.Equals(m_editor.Search.SearchTerm, selected))
      {
        if (m_editor.ShowBrowser)
        {
          m_editor.CurrentBrowser = BrowserTray.Search;
        }
        else
        {
          await m_editor.Search.Clear();
          m_editor.ShowSearchBar = !m_editor.ShowSearchBar;
        }
      }
      else
      {
        m_editor.Search.SearchTerm = selected;
        if (m_editor.ShowBrowser)
        {
          m_editor.CurrentBrowser = BrowserTray.Search;
        }
        else
        {
          m_editor.ShowSearchBar = true;
        }
      }
    }

    /// <inheritdoc />
    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString(
               "Error Opening Search",
               876);
    }

    public Keys Shortcut { get; } = UI.Extensions.Modifier | Eto.Forms.Keys.F;
  }
}
