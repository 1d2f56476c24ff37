/*
 * Resets the terminal zoom to 1.0. The command is enabled only while the zoom differs from that
 * value, and this is re-checked each time Zoom changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class TerminalResetZoomCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    protected TerminalResetZoomCommand()
    : base()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Terminal, nameof(ITerminalAspect.Zoom));
    }

    public override Task Execute(CancellationToken token)
    {
      try {
        m_editor.Terminal.Zoom = 1.0f;
      }
      catch (Exception exception) {
        RhinoCode.Logger.Error($"Error setting terminal zoom | {exception}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      // The comparison is exact, so a zoom of 1.0001 still enables the command.
      CanExecute = !m_editor.Terminal.Zoom.Equals(1.0f);
    }
  }
}
