/*
 * Moves the search aspect back to its previous search term. Bind keeps CanExecute in step with the
 * code and search state. A failure in PrevTerm is logged and pushed as an error message instead of
 * propagating.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class SearchPrevTermCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    protected SearchPrevTermCommand()
    { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      this.Bind(this.OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      this.Bind(this.OnModelChanged, editor.Search, nameof(ISearchAspect.IsSearching));
      this.Bind(this.OnModelChanged, editor.Search, nameof(ISearchAspect.HasSearchCriteria));
    }

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        await m_editor.Search.PrevTerm();
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error selecting previous search match | {e}");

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
    }

    protected virtual void OnModelChanged()
    {
      // The command is enabled only with open codes, no running search and a search term present
      // in the criteria.
      this.CanExecute = m_editor.Codes.HasCodes == true &&
                        m_editor.Search.IsSearching == false    &&
                        m_editor.Search.Criteria.HasSearchTerm == true;
    }
  }
}
