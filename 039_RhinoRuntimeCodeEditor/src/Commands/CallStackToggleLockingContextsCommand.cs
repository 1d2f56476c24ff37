/*
 * A switch command that shows or hides context locks in the call stack by setting
 * ShowContextLocks. Mode mirrors that flag. The command is enabled only when no preview is being
 * viewed, the call stack is inspectable and the current code has a debug frame.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Editor.Aspects;
using Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Serialization;

public abstract class CallStackToggleLockingContextsCommand<TEditor> : EditorToggleCommand<TEditor>
  where TEditor : IEditor
{
  protected CallStackToggleLockingContextsCommand() : base(false)
  {
  }

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.Current), nameof(editor.Codes.Current.DebugFrame));

    Bind(OnModelChanged, editor.CallStack, nameof(editor.CallStack.ShowContextLocks));

    Bind(OnModelChanged, editor.CallStack, nameof(editor.CallStack.CanInspect));

    Bind(OnModelChanged, editor.Preview, nameof(editor.Preview.IsViewing));
  }

  public override Task Switch(bool mode, CancellationToken token)
  {
    // The switch only writes the flag. Mode follows through the ShowContextLocks binding.
    m_editor.CallStack.ShowContextLocks = mode;

    return Task.CompletedTask;
  }

  protected virtual void OnModelChanged()
  {
    Mode = m_editor.CallStack.ShowContextLocks;

    // A null current code falls back to ExecFrame.Empty. Having no code and having no frame
    // therefore both disable the command.
    CanExecute =
      !m_editor.Preview.IsViewing &&
      m_editor.CallStack.CanInspect &&
      (m_editor.Codes.Current?.DebugFrame ?? ExecFrame.Empty) != ExecFrame.Empty;
  }
}
