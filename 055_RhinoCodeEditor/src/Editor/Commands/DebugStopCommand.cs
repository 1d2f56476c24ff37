/*
 * Stops debugging of the current code through its debug controls when run, and does nothing when
 * there is no current code or it has no debug controls.
 */
namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.debugStop", Keys.Shift | Keys.F5, false)]
internal sealed class DebugStopCommand : WithDebugCodeCommand
{
#region Constructors

    public DebugStopCommand()
    {
        Title = Localization.LocalizeString("Stop Debug", 17);
        Description = Localization.LocalizeString("Stop debugging", 18);
    }

#endregion

    public override Task ExecuteWith(RCE rce)
    {
        var code = rce.GetModel().Codes.Current?.Code;

        if (code is not null && code.HasDebugControls)
        {
            code.DebugControls.Stop();
        }

        return Task.CompletedTask;
    }
}
