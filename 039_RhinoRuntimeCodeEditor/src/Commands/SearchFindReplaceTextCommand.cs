/*
 * Copies the selected text of a code view into the editor's search term. The preview editor is
 * used when a code preview is showing; otherwise the current code's editor is used. Availability
 * requires either open codes or a code preview.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class SearchFindReplaceTextCommand<TEditor>
  : EditorCommand<TEditor> where TEditor : IEditor
  {
    protected SearchFindReplaceTextCommand() : base() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewingCode));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
    }

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        // The preview takes priority. If its editor cannot be found, execution falls through to
        // the current code's selection.
        if (m_editor.Preview.IsViewingCode &&
          m_editor.Codes.TryFindPreviewEditor(out var preview) == true)
        {
          var text = await preview.GetSelected();
          await SetSearchTerm(text);
          return;
        }

        var current = m_editor.Codes.Current;
        // With no preview editor and no current code, the search term is left unchanged.
        if (current is not null)
        {
          var text = await current.Editor.GetSelected();
          await SetSearchTerm(text);
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error(string.Format(
          "Error toggling find/replace | {0}", e
          ));
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error
          ));
      }
    }

    /// <summary>
    /// The selection returned by the editor becomes the term as is; subclasses can override this to
    /// act on the term.
    /// </summary>
    protected virtual Task SetSearchTerm(string term)
    {
      m_editor.Search.SearchTerm = term;
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Codes.HasCodes || m_editor.Preview.IsViewingCode;
    }
  }
}
