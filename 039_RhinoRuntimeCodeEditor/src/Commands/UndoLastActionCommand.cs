/*
 * Undoes the last editor-level action and keeps the command's label in step with the undo stack.
 * Each Changed event from the actions aspect reaches OnModelChanged, which peeks at the next undo
 * entry. A real entry gives an action-specific title and description and enables the command.
 * ActionIdentity.None gives generic text and disables it.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Rhino.Runtime.Code.Serialization;
using Editor.Models;
using Editor.Aspects;

public abstract class UndoLastActionCommand<TEditor> : EditorActionCommand<TEditor>
  where TEditor : IEditor
{
  protected UndoLastActionCommand() : base()
  {
  }

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind<IActionsAspect>(a => OnModelChanged(a), editor, nameof(editor.Actions));
  }

  public override async Task Execute(CancellationToken token)
  {
    try
    {
      // UndoLast is awaited, so both synchronous and asynchronous failures reach this catch.
      await m_editor.Actions.UndoLast(token);
    }
    catch (Exception x)
    {
      RhinoCode.Logger.Error($"Error undoing last action | {x}");

      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }
  }

  protected override void OnActionsChanged(IActionStack? action) => OnModelChanged();

  protected abstract string GetTitle();

  protected abstract string GetDescription();

  protected abstract string GetTitle(ActionIdentity action);

  protected abstract string GetDescription(ActionIdentity action);

  protected virtual void OnModelChanged()
  {
    // The is-var pattern always matches; it only names the peeked value so the None comparison can
    // follow.
    if (m_editor.Actions.PeekUndo() is var action && action != ActionIdentity.None)
    {
      Title = GetTitle(action);
      Description = GetDescription(action);
      CanExecute = true;
      return;
    }

    Title = GetTitle();
    Description = GetDescription();
    CanExecute = false;
  }
}
