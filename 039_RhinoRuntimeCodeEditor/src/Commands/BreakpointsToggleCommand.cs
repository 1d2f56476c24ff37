/*
 * Switches all breakpoints between active and inactive in one step. Mode mirrors whether any
 * breakpoint is active, and the command is enabled only while breakpoints exist. Both values
 * refresh when HasBreakpoints or HasActiveBreakpoints change.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Rhino.Runtime.Code.Serialization;
using Editor.Models;

public abstract class BreakpointsToggleCommand<TEditor> : EditorToggleCommand<TEditor>
  where TEditor : IEditor
{
  protected BreakpointsToggleCommand() : base(false)
  {
  }

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor.Breakpoints, nameof(editor.Breakpoints.HasBreakpoints));
    
    Bind(OnModelChanged, editor.Breakpoints, nameof(editor.Breakpoints.HasActiveBreakpoints));
  }

  public override async Task Switch(bool mode, CancellationToken token)
  {
    try
    {
      // The requested mode goes straight to the breakpoints model. A failure is logged and shown
      // as an editor error, not rethrown.
      await m_editor.Breakpoints.ToggleAny(mode);
    }
    catch (Exception x)
    {
      RhinoCode.Logger.Error($"Error toggling breakpoints | {x}");

      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }
  }

  protected virtual void OnModelChanged()
  {
    Mode = m_editor.Breakpoints.HasActiveBreakpoints;

    CanExecute = m_editor.Breakpoints.HasBreakpoints;
  }
}
