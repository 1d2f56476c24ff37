/*
 * Base for undoable actions: each carries an ActionIdentity and implements async Undo and Redo
 * against the editor. The generic form also keeps the command the action belongs to in m_command
 * for subclasses to use.
 */
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
  internal abstract class CommandAction : ICommandAction
  {
    public ActionIdentity Id { get; protected set; }

    public abstract Task Redo(RCE rce);
    public abstract Task Undo(RCE rce);

    public CommandAction(ActionIdentity identity)
    {
      Id = identity;
    }

    public CommandAction(string name)
    {
      Id = new ActionIdentity(name);
    }
  }

  internal abstract class CommandAction<TCommand> : CommandAction
    where TCommand : BaseCommand
  {
    protected readonly TCommand m_command;

    public CommandAction(TCommand command, ActionIdentity identity) : base(identity) =>
      m_command = command;

    public CommandAction(TCommand command, string name) : base(name) =>
      m_command = command;
  }
}
