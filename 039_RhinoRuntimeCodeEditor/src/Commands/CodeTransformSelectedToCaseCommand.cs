/*
 * Changes the case of the selected text in the current code's editor to the TextCasing fixed at
 * construction. The enabled state is recomputed when the preview, the code list, the run state or
 * the current item's stored status and read-only flag change. It requires a current item that can
 * be written.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeTransformSelectedToCaseCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    /// <summary>
    /// Fixed per instance, so each casing needs its own command instance.
    /// </summary>
    protected readonly TextCasing m_casing;

    /// <summary>
    /// Constructs an instance of the <see cref="CodeTransformSelectedToCaseCommand{TEditor}"/> class.
    /// </summary>
    protected CodeTransformSelectedToCaseCommand(TextCasing casing)
    {
      m_casing = casing;
    }

    /// <inheritdoc />
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewing));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.IsRunning));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.Current), nameof(ICodeItem.StoredStatus));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.Current), nameof(ICodeItem.ReadOnly));
    }

    /// <inheritdoc />
    public override async Task Execute(CancellationToken token)
    {
      try
      {
        if (m_editor.Codes.TryGetCurrent(out var editItem))
        {
          // Only the casing is passed, so what counts as the selection is left to the editor.
          await editItem.Editor.TransformSelectedToCase(m_casing);
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error applying text case transform | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      // Requires codes, no running code, no preview and a writable current item. For example, a
      // read-only current item disables the command even though codes exist.
      CanExecute = m_editor.Codes.HasCodes &&
        !m_editor.Codes.IsRunning &&
        !m_editor.Preview.IsViewing &&
        m_editor.Codes.TryGetCurrent(out ICodeItem codeEditItem) &&
        !codeEditItem.ReadOnly;
    }
  }
}
