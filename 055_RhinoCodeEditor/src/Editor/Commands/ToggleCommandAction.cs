using System;
using Rhino;
using System.Threading.Tasks;


namespace RhinoCodeEditor.Editor.Commands
{
  /// <summary>
  /// Command action for commands that are treated as toggles.
  /// The stored command is executed twice - once on undo and once on redo.
  /// For this to work, the command actions need to be locked before executing the command.
  /// </summary>
  internal class ToggleCommandAction : CommandAction<BaseCommand>
  {
    public ToggleCommandAction(BaseCommand command, ActionIdentity identity) : base(command, identity)
    {
    }

    public ToggleCommandAction(BaseCommand command, string name) : base(command, new ActionIdentity(name))
    {
    }

    public async override Task Undo(RCE rce)
    {
      // Actions are locked around the replay. Undo and redo run the same toggle, and recording it
      // would add a new step.
      rce.Actions.Enabled = false;
      await rce.ActiveCommands.Execute(m_command);
      rce.Actions.Enabled = true;
    }

    public async override Task Redo(RCE rce)
    {
      // Same lock as Undo, because a toggle's redo is the very same execution.
      rce.Actions.Enabled = false;
      await rce.ActiveCommands.Execute(m_command);
      rce.Actions.Enabled = true;
    }
  }
}
