/*
 * Redoes the last editor-level action and keeps the command's label in step with the redo stack.
 * Each Changed event from the actions aspect reaches OnModelChanged, which peeks at the next redo
 * entry. A real entry gives an action-specific title and description and enables the command.
 * ActionIdentity.None gives generic text and disables it.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Editor.Aspects;
using Editor.Models;
using Rhino.Runtime.Code.Serialization;

public abstract class RedoLastActionCommand<TEditor> : EditorActionCommand<TEditor>
  where TEditor : IEditor
{
  protected RedoLastActionCommand() : base()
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
      // RedoLast is awaited, so both synchronous and asynchronous failures reach this catch.
      await m_editor.Actions.RedoLast(token);
    }
    catch (Exception x)
    {
      RhinoCode.Logger.Error($"Error redoing last action | {x}");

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
    if (m_editor.Actions.PeekRedo() is var action && action != ActionIdentity.None)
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
