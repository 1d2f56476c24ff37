/*
 * Toggles the replace section of the mini editor's search bar. Bind runs OnModelChanged when
 * search-bar visibility, replace-bar visibility or the search's CanReplace changes. OnModelChanged
 * mirrors ShowReplaceBar into Mode and enables the command only while the search bar is shown and
 * replacing is possible. Switch applies the requested mode to the editor.
 */
using System.Threading;
using System.Threading.Tasks;

using Rhino;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Mini;

/// <summary>
/// Search & replace bar toggle command.
/// </summary>
[CommandIdentity("editor.toggleReplaceBar", CommandExposure.Public)]
public class SearchReplaceBarToggleCommand<TEditor> : EditorToggleCommand<TEditor>
  where TEditor : IMiniEditor
{
  #region Constructor

  public SearchReplaceBarToggleCommand()
  : base(true)
  {
    Title = Localization.LocalizeString("Toggle Search & Replace Bar", 880);
    Description = Localization.LocalizeString("Toggle search and replace visibility", 881);
  }

  #endregion

  //-------------------------------------------------------------------------------------------------

  #region Methods

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor, "ShowSearchBar");
    Bind(OnModelChanged, editor, "ShowReplaceBar");
    Bind(OnModelChanged, editor.Search, "CanReplace");
  }

  public override Task Switch(bool mode, CancellationToken token)
  {
    m_editor.ShowReplaceBar = mode;

    // Turning the replace bar off also empties an existing replace term; turning it on leaves the
    // term as it was.
    if(!mode && m_editor.Search.Criteria.HasReplaceTerm)
    {
      m_editor.Search.ReplaceTerm = string.Empty;
    }
    
    return Task.CompletedTask;
  }

  #endregion

  //-------------------------------------------------------------------------------------------------

  #region Protected

  protected virtual void OnModelChanged()
  {
    // Mode follows the editor's actual state, so a change made elsewhere to ShowReplaceBar is
    // reflected in the toggle.
    Mode = m_editor.ShowReplaceBar;
    CanExecute = m_editor.ShowSearchBar &&
      m_editor.Search.CanReplace;
  }

  protected override string GetErrorMessage() =>
    Localization.LocalizeString("Error Toggling Search/Replace Bar", 882);

  #endregion
}
