/*
 * Runs the active script without stopping at breakpoints by forwarding to the plain run command on
 * Ctrl+F5. It is enabled only when the editor is not debugging and the debug-run command is
 * enabled, so it follows that command's availability.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.UI;

using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.runNotDebugCode", Keys.F5 | Keys.Control, skipsReadOnly: false, skipsLockedState: true)]
  class CodeRunNoDebugCommand : WithCodeCommand
  {
    /// <summary>
    /// Looked up again on every UpdateState; ExecuteWith returns a null task if no update has run
    /// yet.
    /// </summary>
    protected BaseCommand m_runCmd;

    public CodeRunNoDebugCommand()
    {
      Title = Localization.LocalizeString("Run Without Debugging", 689);
      ToolTip = Localization.LocalizeString("Run script without stopping at breakpoints", 690);
      Enabled = false;
    }

    public override Task ExecuteWith(RCE rce)
    {
      return m_runCmd?.ExecuteWith(rce);
    }

    public override void UpdateState(RCE rce)
    {
      var state = rce.ActiveState;
      var commands = rce.ActiveCommands;
      var canDebug = (commands.Find<CodeRunDebugCommand>()?.Enabled ?? false);

      // Example: while DebuggingCode this stays disabled even when debug-run is enabled; in every
      // other state it takes the value of canDebug.
      if (state.CurrentState == EditorState.DebuggingCode)
        Enabled = false;
      else if (canDebug)
        Enabled = true;
      else Enabled = false;

      m_runCmd = commands.Find<CodeRunCommand>();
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
