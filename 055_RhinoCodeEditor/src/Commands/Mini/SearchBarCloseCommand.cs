/*
 * Hides the mini editor's search bar and clears the search. Bind hooks OnModelChanged to the
 * editor's ShowSearchBar property, so the command is enabled only while the bar is visible.
 */
using System.Threading;
using System.Threading.Tasks;

using Rhino;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Mini;

/// <summary>
/// Closes search bar.
/// </summary>
[CommandIdentity("editor.closeSearchBar", CommandExposure.Public)]
public class SearchBarCloseCommand<TEditor> : EditorCommand<TEditor>
  where TEditor : IMiniEditor
{
  #region Constructor

  public SearchBarCloseCommand()
  {
    Title = Localization.LocalizeString("Close Search Bar", 877);
    Description = Localization.LocalizeString("Close search bar", 878);
  }

  #endregion

  //-------------------------------------------------------------------------------------------------

  #region Methods

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor, "ShowSearchBar");
  }

  public override async Task Execute(CancellationToken token)
  {
    // The bar is hidden first, then the search is cleared asynchronously; because Clear is
    // awaited, any exception it raises reaches the caller of Execute.
    m_editor.ShowSearchBar = false;
    await m_editor.Search.Clear();
  }

  #endregion

  //-------------------------------------------------------------------------------------------------

  #region Protected

  protected virtual void OnModelChanged()
  {
    // Mirrors visibility directly: a hidden bar disables the command, so closing an already closed
    // bar cannot be triggered.
    CanExecute = m_editor.ShowSearchBar;
  }

  protected override string GetErrorMessage() =>
    Localization.LocalizeString("Error Closing Search Bar", 879);

  #endregion
}
