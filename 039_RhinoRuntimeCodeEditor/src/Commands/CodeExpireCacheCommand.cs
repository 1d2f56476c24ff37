/*
 * Expires the cache of the current code on request. Execute runs synchronously and always returns
 * a completed task. Failures are logged and shown as an editor message. The command is enabled
 * only while codes are open, none is running and no preview is showing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeExpireCacheCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    protected CodeExpireCacheCommand() { }

    /// <inheritdoc />
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewing));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.IsRunning));
    }

    /// <inheritdoc />
    public override Task Execute(CancellationToken token)
    {
      try
      {
        // Expire the current code cache...
        if (m_editor.Codes.TryGetCurrent(out Code? code))
        {
          // With no current code, TryGetCurrent fails and the command does nothing.
          code.ExpireCache();
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error expiring code cache | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      // Recomputed whenever HasCodes, IsRunning or IsViewing changes, because Bind subscribes to
      // exactly those three properties.
      CanExecute = (m_editor.Codes.HasCodes &&
        !m_editor.Codes.IsRunning &&
        !(m_editor.Preview.IsViewing));
    }
  }
}
