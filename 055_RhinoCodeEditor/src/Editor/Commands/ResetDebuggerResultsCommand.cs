/*
 * Resets the debugger panels of the current code through its debug controls; when there is no
 * current code, or it has no debug controls, nothing happens.
 */
namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.resetDebuggerResults")]
internal sealed class ResetDebuggerResultsCommand : WithDebugResultsCommand
{
#region Constructors

    public ResetDebuggerResultsCommand()
    {
        Title = Localization.LocalizeString("Reset Debugger", 19);
        Description = Localization.LocalizeString("Reset debugger panels", 20);
    }

#endregion

    public override Task ExecuteWith(RCE rce)
    {
        var code = rce.GetModel().Codes.Current?.Code;

        if (code is not null && code.HasDebugControls)
        {
            code.DebugControls.Reset();
        }

        return Task.CompletedTask;
    }
}
