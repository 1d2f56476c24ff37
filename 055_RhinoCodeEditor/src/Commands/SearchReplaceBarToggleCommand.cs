/*
 * Shows or hides the replace bar beneath the search bar. Bind listens to ShowSearchBar and
 * ShowReplaceBar on the editor and to CanReplace on its search. Each change copies ShowReplaceBar
 * into Mode and allows execution only when the search bar is visible and replacing is possible.
 */
using System.Threading.Tasks;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.toggleReplaceBar")]
  public class SearchReplaceBarToggleCommand : EditorToggleCommand<IMiniEditor>
  {
    public SearchReplaceBarToggleCommand() : base(Value: true)
    {
      Title = Localization.LocalizeString(
                "Toggle Search & Replace Bar",
                880);
      Description = Localization.LocalizeString(
                "Toggle search and replace visiblity",
                881);
    }

    public override void Bind(IMiniEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor, nameof(IMiniEditor.ShowSearchBar));
      Bind(OnModelChanged, editor, nameof(IMiniEditor.ShowReplaceBar));
      // This binding targets the Search object rather than the editor, because CanReplace is read
      // from there.
      Bind(OnModelChanged, editor.Search, nameof(editor.Search.CanReplace));
    }

    public override Task Switch(bool mode)
    {
      m_editor.ShowReplaceBar = mode;
      // Hiding the bar also empties an existing replace term, so no replacement stays pending
      // while the bar is hidden.
      if (!mode && m_editor.Search.Criteria.HasReplaceTerm)
      {
        m_editor.Search.ReplaceTerm = string.Empty;
      }

      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      Mode = m_editor.ShowReplaceBar;
      CanExecute = m_editor.ShowSearchBar && m_editor.Search.CanReplace;
    }

    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString(
               "Error Toggling Search/Replace Bar",
               882);
    }
  }
}
