/*
 * Asks the call stack model to move to its previous frame. The command is enabled only when the
 * stack is inspectable and reports a previous frame. It is re-checked whenever CanInspect or
 * HasPrevFrame changes.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Rhino.Runtime.Code.Serialization;
using Editor.Models;
using Editor.Aspects;

public abstract class CallStackPrevFrameCommand<TEditor> : EditorCommand<TEditor>
  where TEditor : IEditor
{
  protected CallStackPrevFrameCommand() : base()
  {
  }

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor.CallStack, nameof(editor.CallStack.CanInspect));

    Bind(OnModelChanged, editor.CallStack, nameof(editor.CallStack.HasPrevFrame));
  }

  public override async Task Execute(CancellationToken token)
  {
    try
    {
      // Awaiting lets asynchronous failures land in the catch as well. The catch logs the error
      // and pushes an editor message instead of rethrowing.
      await m_editor.CallStack.PrevFrame();
    }
    catch (Exception x)
    {
      RhinoCode.Logger.Error($"Error moving down callstack | {x}");

      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }
  }

  protected virtual void OnModelChanged()
  {
    CanExecute =
      m_editor.CallStack.CanInspect &&
      m_editor.CallStack.HasPrevFrame;
  }
}
