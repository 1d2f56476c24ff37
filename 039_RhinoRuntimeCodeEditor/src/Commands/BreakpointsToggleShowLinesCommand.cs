/*
 * A switch command that shows or hides code lines on breakpoints by writing ShowCodeLines on the
 * breakpoints model. Mode tracks ShowCodeLines and availability tracks HasBreakpoints, and both
 * are refreshed through property bindings.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Rhino.Runtime.Code.Serialization;
using Editor.Models;

public abstract class BreakpointsToggleShowLinesCommand<TEditor> : EditorToggleCommand<TEditor>
  where TEditor : IEditor
{
  protected BreakpointsToggleShowLinesCommand() : base(false)
  {
  }

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor.Breakpoints, nameof(editor.Breakpoints.HasBreakpoints));

    Bind(OnModelChanged, editor.Breakpoints, nameof(editor.Breakpoints.ShowCodeLines));
  }

  public override Task Switch(bool mode, CancellationToken token)
  {
    try
    {
      // The assignment is synchronous, so the method returns a completed task. An exception from
      // the setter is logged and turned into an editor error message.
      m_editor.Breakpoints.ShowCodeLines = mode;
    }
    catch (Exception x)
    {
      RhinoCode.Logger.Error($"Error toggling show context on breakpoints | {x}");

      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }

    return Task.CompletedTask;
  }

  protected virtual void OnModelChanged()
  {
    Mode = m_editor.Breakpoints.ShowCodeLines;

    CanExecute = m_editor.Breakpoints.HasBreakpoints;
  }
}
