/*
 * Clears the mini editor's terminal, the clearing itself being done by the library base command.
 * If the last run failed, its errors are first dropped from the messages so they do not outlive
 * the cleared output.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using System.Threading.Tasks;
using System.Threading;

namespace RhinoCodeEditor.Commands.Mini;

[CommandIdentity("editor.clearTerminal", CommandExposure.Public)]
public class TerminalClearCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TerminalClearCommand<TEditor> where TEditor : IMiniEditor
{
    public TerminalClearCommand()
    {
        Title = Localization.LocalizeString("Clear Terminal", 136);
        Description = Localization.LocalizeString("Clears terminal contents", 137);
    }

    public override Task Execute(CancellationToken token)
    {
        // Both checks are needed: with no current code, or after a successful run, messages and
        // result are left unchanged.
        if (m_editor.Codes.TryGetCurrent(out var code) && code.LastResult.Failure)
        {
            // remove errors in messages if code was set to failure
            m_editor.Messages.PopErrors();
            // Resetting after popping the errors means the code no longer carries the failed
            // result.
            code.ResetResult();
        }
        // The base clearing runs in every case, whether the last run failed or not.
        return base.Execute(token);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Clearing Terminal", 888);
}
