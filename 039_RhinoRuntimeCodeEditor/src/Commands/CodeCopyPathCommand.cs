/*
 * Copies the current code's storage location to the clipboard, as text from ToNormPath, through a
 * clipboard hook that a subclass provides. Bind refreshes availability when the current code, its
 * stored status, its read-only flag or the preview state changes. The command is enabled only
 * outside preview and when the current code has storage. Execute repeats that storage check and
 * does nothing otherwise.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeCopyPathCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
  {
    protected abstract void CopyToClipboard(string text);

    protected CodeCopyPathCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, "Current");
      Bind(OnModelChanged, editor.Codes, "Current", nameof(ICodeItem.StoredStatus));
      Bind(OnModelChanged, editor.Codes, "Current", nameof(ICodeItem.ReadOnly));
      Bind(OnModelChanged, editor.Preview, "IsViewing");
    }

    public override Task Execute(CancellationToken token)
    {
      try
      {
        if (m_editor.Codes.TryGetCurrent(out Code item) &&
            item.HasStorage)
        {
          // The storage Uri is converted with ToNormPath before it is handed to the clipboard
          // hook.
          CopyToClipboard(item.Storage.Uri.ToNormPath());
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error copying code storage uri | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      CanExecute =
          !m_editor.Preview.IsViewing &&
          m_editor.Codes.TryGetCurrent(out Code item) &&
          item.HasStorage;
    }
  }
}
