/*
 * Clears the terminal through the base command, but first resets the current code's last run
 * result to empty if that result was a failure. The command keeps the base enablement rules and
 * also disables itself while code is running.
 */
using System.Threading;
using System.Threading.Tasks;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.clearTerminal")]
  public class TerminalClearCommand : Rhino.Runtime.Code.Editor.Commands.TerminalClearCommand<IMiniEditor>
  {
    public TerminalClearCommand()
    {
      Title = Localization.LocalizeString(
                "Clear Terminal",
                136);
      Description = Localization.LocalizeString(
                "Clears terminal contents",
                137);
    }

    public override Task Execute(CancellationToken token)
    {
      if (m_editor.Codes.TryGetCurrent(out var last) && last.LastResult.Failure)
      {
        last.LastResult = Rhino.Runtime.Code.Execution.RunResult.Empty;
      }

      return base.Execute(token);
    }

    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString(
               "Error Clearing Terminal",
               888);
    }

    protected override void OnModelChanged()
    {
      base.OnModelChanged();
      // The &= keeps any false from the base check, and running code forces false.
      CanExecute &= !m_editor.Codes.IsRunning;
    }
  }
}
