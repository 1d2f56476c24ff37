/*
 * Provides an editor command that clears every breakpoint in the bound editor. The command is
 * enabled only while the breakpoints model reports any breakpoints.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Rhino.Runtime.Code.Serialization;
using Editor.Models;

public abstract class BreakpointsClearCommand<TEditor> : EditorCommand<TEditor>
  where TEditor : IEditor
{
  protected BreakpointsClearCommand() : base()
  {
  }

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    // Availability is re-evaluated whenever HasBreakpoints changes on the breakpoints model.
    Bind(OnModelChanged, editor.Breakpoints, nameof(editor.Breakpoints.HasBreakpoints));
  }

  public override async Task Execute(CancellationToken token)
  {
    try
    {
      await m_editor.Breakpoints.Clear();
    }
    catch (Exception x)
    {
      // The exception is not rethrown after it is logged and shown, so the returned task completes
      // normally.
      RhinoCode.Logger.Error($"Error clearing breakpoints | {x}");

      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }
  }

  protected virtual void OnModelChanged()
  {
    CanExecute = m_editor.Breakpoints.HasBreakpoints;
  }
}
