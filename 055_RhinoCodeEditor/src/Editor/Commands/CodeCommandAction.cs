/*
 * Adds a code Guid to both command action bases, so an undoable action records which code it
 * belongs to. The generic form also keeps the command, and the name-only constructors create a new
 * ActionIdentity with a fresh Guid.
 */
using System;

namespace RhinoCodeEditor.Editor.Commands
{
  internal abstract class CodeCommandAction : CommandAction, ICodeCommandAction
  {
    public System.Guid CodeId { get; }

    protected CodeCommandAction(ActionIdentity identity, Guid codeId) : base(identity) => CodeId = codeId;

    protected CodeCommandAction(string name, Guid codeId) : base(new ActionIdentity(name)) => CodeId = codeId;
  }

  internal abstract class CodeCommandAction<TCommand> : CommandAction<TCommand>, ICodeCommandAction
    where TCommand : BaseCommand
  {
    public Guid CodeId { get; }

    protected CodeCommandAction(TCommand command, ActionIdentity identity, Guid codeId) : base(command, identity) =>
      CodeId = codeId;

    protected CodeCommandAction(TCommand command, string name, Guid codeId) : base(command, new ActionIdentity(name)) =>
      CodeId = codeId;
  }
}
