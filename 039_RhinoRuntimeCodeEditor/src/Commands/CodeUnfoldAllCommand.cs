/*
 * Unfolds everything in the view being looked at. When the preview shows code and a preview editor
 * can be found, that editor is unfolded; otherwise the current edit item's editor is unfolded. The
 * command is enabled when codes are open or a code preview is shown, and it is re-evaluated on
 * changes to either.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeUnfoldAllCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    protected CodeUnfoldAllCommand() { }

    /// <inheritdoc />
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewingCode));
    }

    /// <inheritdoc />
    public override async Task Execute(CancellationToken token)
    {
      try
      {
        // Preview? Or Edit?
        if (m_editor.Preview.IsViewingCode &&
          m_editor.Codes.TryFindPreviewEditor(out var previewItem))
        {
          // Returning after the preview leaves the edit item's folding unchanged. A failed preview
          // lookup falls through to the current edit item.
          await previewItem.UnfoldAll();
          return;
        }

        if (m_editor.Codes.TryGetCurrent(out var editItem))
        {
          await editItem.Editor.UnfoldAll();
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error unfolding all | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      // Either condition is enough, so a shown code preview enables unfolding even with no open
      // code.
      CanExecute = m_editor.Codes.HasCodes || m_editor.Preview.IsViewingCode;
    }
  }
}
