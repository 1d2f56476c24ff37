/*
 * Reverts the current code by calling Load on it. The command is enabled only for a current code
 * whose status is exactly Stored and that is not read-only. This is rechecked whenever the current
 * code, its status or its read-only flag changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeRevertCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
  {
    protected CodeRevertCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, "Current");
      Bind(OnModelChanged, editor.Codes, "Current", nameof(ICodeItem.StoredStatus));
      Bind(OnModelChanged, editor.Codes, "Current", nameof(ICodeItem.ReadOnly));
    }

    public override Task Execute(CancellationToken token)
    {
      try
      {
        if (m_editor.Codes.TryGetCurrent(out Code code))
        {
          code.Load();
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error reverting code | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      // Exactly Stored is required here, unlike delete, which accepts any status at or above
      // Stored.
      CanExecute =
          m_editor.Codes.TryGetCurrent(out ICodeItem item) &&
          item.StoredStatus == StorageStatus.Stored &&
          !item.ReadOnly;
    }
  }
}
