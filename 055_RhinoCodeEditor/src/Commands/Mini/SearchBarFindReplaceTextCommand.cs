/*
 * Opens or toggles search for the mini editor, bound to the modifier plus F. SetSearchTerm
 * overrides the inherited find-replace step and acts on the selected text and on whether the
 * browser is shown. A new term is stored, and focus moves to the browser's search box or to the
 * search bar. Repeating the current term either focuses the box or clears the search and flips the
 * bar.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Mini;

/// <summary>
/// Search and replace command with ability to toggle the replace section.
/// </summary>
[CommandIdentity("editor.findReplace", CommandExposure.Public)]
public class SearchBarFindReplaceTextCommand<TEditor> : SearchFindReplaceTextCommand<TEditor>
  where TEditor : IMiniEditor
{
  #region Properties

  public Keys Shortcut { get; }
  
  #endregion

  #region Constructor

  public SearchBarFindReplaceTextCommand()
  {
    Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.F;
    
    Title = Localization.LocalizeString("Search and Replace", 874);
    Description = Localization.LocalizeString("Search for text and replace", 875);

    base.Keys = new ShortKeys(Shortcut);
  }

  #endregion

  #region Methods

  /// <inheritdoc />
  protected override async Task SetSearchTerm(string selected)
  {
    // Same term again with no browser shown: a visible bar closes with the search cleared, and a
    // hidden bar opens.
    if (m_editor.Search.SearchTerm == selected)
    {
      if (m_editor.ShowBrowser)
      {
        m_editor.FocusSearchBox();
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
        m_editor.FocusSearchBox();
      }
      else
      {
        m_editor.FocusSearchBar();
      }
    }
  }

  #endregion

  //-------------------------------------------------------------------------------------------------

  #region Protected

  protected override string GetErrorMessage() =>
    Localization.LocalizeString("Error Opening Search", 876);

  #endregion
}
