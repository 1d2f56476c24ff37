/*
 * Disconnects the debugger from the current code when run, so that the script runs on until it
 * ends.
 */
namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.disconnect")]
internal sealed class DebugDisconnectCommand : WithDebugCodeCommand
{
#region Constructors

    public DebugDisconnectCommand()
    {
        Title = Localization.LocalizeString("Run To End", 684);
        Description = Localization.LocalizeString("Disconnect debugger and run until script ends", 685);
    }

#endregion

    public override Task ExecuteWith(RCE rce)
    {
        var code = rce.GetModel().Codes.Current?.Code;

        // When there is no current code, or it has no debug controls, nothing happens.
        if (code is not null && code.HasDebugControls)
        {
            code.DebugControls.Disconnect();
        }

        return Task.CompletedTask;
    }
}
