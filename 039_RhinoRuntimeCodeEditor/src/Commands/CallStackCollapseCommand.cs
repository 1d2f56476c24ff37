/*
 * Collapses the call stack through TryReduce. The command is enabled only while the call stack can
 * be inspected and has items, and both conditions are re-checked on change. Failures are logged
 * and shown as an editor error.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Editor.Aspects;
using Editor.Models;
using Rhino.Runtime.Code.Serialization;

public abstract class CallStackCollapseCommand<TEditor> : EditorCommand<TEditor>
  where TEditor : IEditor
{
  protected CallStackCollapseCommand() : base()
  {
  }

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor.CallStack, nameof(editor.CallStack.CanInspect));

    Bind(OnModelChanged, editor.CallStack, nameof(editor.CallStack.HasItems));
  }

  public override Task Execute(CancellationToken token)
  {
    try
    {
      // The result of TryReduce is ignored. The call runs synchronously, so the method returns an
      // already completed task.
      m_editor.CallStack.TryReduce();
    }
    catch (Exception x)
    {
      RhinoCode.Logger.Error($"Error collapsing callstack | {x}");

      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }

    return Task.CompletedTask;
  }

  protected virtual void OnModelChanged()
  {
    CanExecute =
      m_editor.CallStack.CanInspect &&
      m_editor.CallStack.HasItems;
  }
}
