/*
 * A base for commands driven by the editor's actions aspect. When the editor's Actions property
 * changes, it moves its Changed subscription from the old aspect to the new one. Each change is
 * then forwarded to the subclass through OnActionsChanged.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Serialization;
using Editor.Aspects;
using Editor.Models;

public abstract class EditorActionCommand<TEditor> : EditorCommand<TEditor>
  where TEditor : IEditor
{
  protected IActionsAspect? m_actions;

  protected EditorActionCommand()
    : base()
  {
  }

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind<IActionsAspect>(a => OnModelChanged(a), editor, nameof(editor.Actions));
  }

  protected virtual void OnModelChanged(IActionsAspect? actions)
  {
    // Unsubscribing first stops a replaced aspect from still calling into this command.
    if (m_actions is not null)
    {
      m_actions.Changed -= OnActionsChanged;
    }

    m_actions = actions;

    if (m_actions is not null)
    {
      m_actions.Changed += OnActionsChanged;
    }
  }

  protected abstract void OnActionsChanged(IActionStack? action);
}
