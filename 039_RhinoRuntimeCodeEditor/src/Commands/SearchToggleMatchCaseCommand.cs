/*
 * Toggles case-sensitive searching. Switch writes the requested mode to the search aspect and
 * reports any failure as a logged error message instead of throwing. OnModelChanged copies
 * IsCaseSensitive back into Mode, so the toggle follows changes made elsewhere.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class SearchToggleMatchCaseCommand<TEditor> :
    SearchToggleCommand<TEditor>
    where TEditor : IEditor
  {
    protected SearchToggleMatchCaseCommand()
    { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      this.Bind(this.OnModelChanged, editor.Search, nameof(ISearchAspect.IsCaseSensitive));
    }

    public override Task Switch
    (
      bool              mode,
      CancellationToken token
    )
    {
      try
      {
        m_editor.Search.IsCaseSensitive = mode;
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error toggling case-sensitive | {e}");

        m_editor.Messages.Push
        (
          new Message
          (
            m_msgId,
            this.GetErrorMessage(),
            MessageKind.Error
          )
        );
      }

      return Task.CompletedTask;
    }

    protected override void OnModelChanged()
    {
      // The base call refreshes CanExecute from CanSearch before the mode is synced.
      base.OnModelChanged();

      this.Mode = m_editor.Search.IsCaseSensitive;
    }
  }
}
