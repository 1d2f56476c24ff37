/*
 * Hides the editor's search bar and clears the current search when executed. Bind hooks
 * OnModelChanged to the editor's ShowSearchBar property, so CanExecute is recomputed whenever that
 * property changes and the command is enabled only while the bar is visible.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands
{

  [CommandIdentity("editor.closeSearchBar")]
  public class SearchBarCloseCommand : EditorCommand<IMiniEditor>
  {
    public SearchBarCloseCommand()
    {
      Title = Localization.LocalizeString(
                "Close Search Bar",
                877);
      Description = Localization.LocalizeString(
                "Close search bar",
                878);
    }

    public override void Bind(IMiniEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor, nameof(IMiniEditor.ShowSearchBar));
    }

    public override async Task Execute(CancellationToken token)
    {
      m_editor.ShowSearchBar = false;
      // The clear is awaited, so Execute finishes only after the search state has been reset.
      await m_editor.Search.Clear();
    }

    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.ShowSearchBar;
    }

    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString(
               "Error Closing Search Bar",
               879);
    }
  }
}
