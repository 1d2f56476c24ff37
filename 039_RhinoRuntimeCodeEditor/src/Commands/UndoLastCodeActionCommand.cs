/*
 * Undoes the last action on the current code's own action stack. Availability starts from having
 * codes and no preview being viewed. When both a current code stack and a current code exist,
 * OnModelChanged either labels the command with the next undo action or falls back to generic text
 * and disables the command.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Serialization;
using Editor.Aspects;
using Editor.Models;

public abstract class UndoLastCodeActionCommand<TEditor> : EditorCommand<TEditor>
  where TEditor : IEditor
{
  protected UndoLastCodeActionCommand() : base()
  {
  }

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.HasCodes));
    
    Bind(OnModelChanged, editor.Actions, nameof(editor.Actions.CurrentCodeStack));
    
    Bind(OnModelChanged, editor.Preview, nameof(editor.Preview.IsViewing));
  }

  public override async Task Execute(CancellationToken token)
  {
    try
    {
      // With no current code stack, the null-coalescing operator awaits an already completed task,
      // so executing does nothing.
      await (m_editor.Actions.CurrentCodeStack?.UndoLast(token) ?? Task.CompletedTask);
    }
    catch (Exception x)
    {
      RhinoCode.Logger.Error($"Error undoing last code action | {x}");

      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }
  }

  protected abstract string GetTitle();

  protected abstract string GetDescription();

  protected abstract string GetTitle(ActionIdentity action, Code code);

  protected abstract string GetDescription(ActionIdentity action, Code code);

  protected virtual void OnModelChanged()
  {
    CanExecute = m_editor.Codes.HasCodes && !m_editor.Preview.IsViewing;

    // Without a stack or a current code, Title and Description keep their earlier values. Only the
    // HasCodes and IsViewing check then sets CanExecute.
    if (m_editor.Actions.CurrentCodeStack is ActionStack undoStack)
    {
      if (m_editor.Codes.Current?.Code is Code code)
      {
        if (undoStack.PeekUndo() is var action && action != ActionIdentity.None)
        {
          Title = GetTitle(action, code);
          Description = GetDescription(action, code);
          CanExecute = CanExecute;
          return;
        }

        // An empty undo stack forces CanExecute to false, whatever the HasCodes and IsViewing
        // check gave.
        Title = GetTitle();
        Description = GetDescription();
        CanExecute &= false;
      }
    }
  }
}
