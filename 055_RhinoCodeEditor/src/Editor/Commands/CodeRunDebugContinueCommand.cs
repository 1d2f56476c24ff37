/*
 * Binds F5 to one of three run commands, chosen from the editor's state: debug-continue while
 * debugging, debug-run when that command is enabled, and plain run otherwise. UpdateState picks
 * the target and copies its title, description and enabled flag onto this command. ExecuteWith
 * then forwards to that target, so UpdateState has to run before the key does anything.
 */
using Eto.Forms;

using RhinoCodeEditor.Attributes;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.runDebugContinueCode", Keys.F5, skipsReadOnly: false, skipsLockedState: true)]
  class CodeRunDebugContinueCommand : WithCodeCommand
  {
    /// <summary>
    /// Set by UpdateState; before the first update it is null and ExecuteWith returns a null task.
    /// </summary>
    protected BaseCommand m_activeCmd;

    public override Task ExecuteWith(RCE rce)
    {
      return m_activeCmd?.ExecuteWith(rce);
    }

    public override void UpdateState(RCE rce)
    {
      var state = rce.ActiveState;
      var commands = rce.ActiveCommands;
      var canDebug = (commands.Find<CodeRunDebugCommand>()?.Enabled ?? false);

      // The debugging check comes first, so while a session is active F5 goes to continue even if
      // debug-run is also enabled.
      if (state.CurrentState == EditorState.DebuggingCode)
        m_activeCmd = commands.Find<DebugContinueCommand>();
      else if (canDebug)
        m_activeCmd = commands.Find<CodeRunDebugCommand>();
      else m_activeCmd = commands.Find<CodeRunCommand>();

      // The target is refreshed before its title, description and enabled flag are copied, so this
      // command shows the target's current values.
      m_activeCmd.UpdateState(rce);
      Title = m_activeCmd.Title;
      ToolTip = m_activeCmd.Description;
      Enabled = m_activeCmd.Enabled;
    }

    public override StateScope StateScope { get; protected set; } =
      StateScope.CurrentStateChange |
      StateScope.ActiveCodeChange |
      StateScope.ActiveProjectChange |
      StateScope.PreviewChanged |
      StateScope.CodeTextChange |
      StateScope.CodeDebuggerChange |
      StateScope.CodeDebuggerBreakpointsChange;
  }
}
