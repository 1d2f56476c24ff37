/*
 * Asks the call stack model to move to its next frame. The command is enabled only when the stack
 * is inspectable and reports a next frame. It is re-checked whenever CanInspect or HasNextFrame
 * changes.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Editor.Aspects;
using Editor.Models;
using Rhino.Runtime.Code.Serialization;

public abstract class CallStackNextFrameCommand<TEditor> : EditorCommand<TEditor>
  where TEditor : IEditor
{
  protected CallStackNextFrameCommand() : base()
  {
  }

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor.CallStack, nameof(editor.CallStack.CanInspect));

    Bind(OnModelChanged, editor.CallStack, nameof(editor.CallStack.HasNextFrame));
  }

  public override async Task Execute(CancellationToken token)
  {
    try
    {
      // Awaiting lets asynchronous failures land in the catch as well. The catch logs the error
      // and pushes an editor message instead of rethrowing.
      await m_editor.CallStack.NextFrame();
    }
    catch (Exception x)
    {
      RhinoCode.Logger.Error($"Error moving up callstack | {x}");

      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }
  }

  protected virtual void OnModelChanged()
  {
    CanExecute =
      m_editor.CallStack.CanInspect &&
      m_editor.CallStack.HasNextFrame;
  }
}
