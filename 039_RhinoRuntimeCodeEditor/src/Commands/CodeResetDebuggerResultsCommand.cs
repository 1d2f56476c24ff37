/*
 * Resets the debug controls of the current code, acting only when that code reports
 * HasDebugControls. The command is enabled when codes are open, debug controls exist and nothing
 * is running. Bind subscribes to HasCodes, HasDebugControls and RunKind, so IsRunning is re-read
 * whenever one of those changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeResetDebuggerResultsCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {

    protected CodeResetDebuggerResultsCommand() {  }

    /// <inheritdoc />
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasDebugControls));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.RunKind));
    }

    /// <inheritdoc />
    public override Task Execute(CancellationToken token)
    {
      try
      {
        if (m_editor.Codes.TryGetCurrent(out Code code) &&
          code.HasDebugControls)
        {
          // The code's own HasDebugControls is checked in Execute, separately from the
          // aspect-level flag used for enabling, before DebugControls is touched.
          code.DebugControls.Reset();
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error resetting debugger results | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Codes.HasCodes &&
        m_editor.Codes.HasDebugControls &&
        !m_editor.Codes.IsRunning;
    }
  }
}
