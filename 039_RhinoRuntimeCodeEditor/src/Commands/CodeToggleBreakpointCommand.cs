/*
 * Toggles a breakpoint in the current edit item's editor. The try block sits inside the
 * current-item check, so only failures of the toggle itself are logged and shown as messages. The
 * command is enabled when codes are open and no preview of any kind is showing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeToggleBreakpointCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    /// <inheritdoc />
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewing));
    }

    /// <inheritdoc />
    public override async Task Execute(CancellationToken token)
    {
      // With no current item, the returned task completes without doing anything.
      if (m_editor.Codes.TryGetCurrent(out var editItem))
      {
        try
        {
          await editItem.Editor.ToggleBreakpoint();
        }
        catch (Exception ex)
        {
          RhinoCode.Logger.Error($"Error toggling editor breakpoint | {ex}");
          m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }
      }
    }

    protected virtual void OnModelChanged()
    {
      // This enables when there are codes and no preview is shown.
      CanExecute = m_editor.Codes.HasCodes && (!(m_editor.Preview.IsViewing));
    }

    protected CodeToggleBreakpointCommand() {  }
  }
}
