/*
 * Base for the search option toggles. It passes false to the toggle base and enables the toggle
 * only while the search aspect reports CanSearch, updating whenever that property changes.
 */
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class SearchToggleCommand<TEditor>
    : EditorToggleCommand<TEditor>
    where TEditor : IEditor
  {
    protected SearchToggleCommand() : base(false)
    { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      this.Bind(this.OnModelChanged, editor.Search, nameof(ISearchAspect.CanSearch));
    }

    protected virtual void OnModelChanged()
    {
      this.CanExecute = m_editor.Search.CanSearch;
    }
  }
}
