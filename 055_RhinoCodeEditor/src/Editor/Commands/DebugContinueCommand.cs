/*
 * Resumes the debugger on the current code when run; the command has no UpdateState of its own, so
 * whether it is enabled comes from WithDebugCodeCommand.
 */
namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.debugContinue", Keys.F5, false)]
internal sealed class DebugContinueCommand : WithDebugCodeCommand
{
#region Constructors

    public DebugContinueCommand()
    {
        Title = Localization.LocalizeString("Continue", 9);
        Description = Localization.LocalizeString("Continue debugging", 10);
    }

#endregion

    public override Task ExecuteWith(RCE rce)
    {
        var item = rce.GetModel().Codes.Current;

        // With no current item there is nothing to resume, and the task completes without effect.
        if (item is not null)
        {
            var code = item.Code;

            if (code.HasDebugControls)
            {
                // When the item has locked contexts, they are passed to ContinueWith; with none,
                // the plain Continue is used.
                if (item.LockedContexts.Count > 0)
                {
                    code.DebugControls.ContinueWith(item.LockedContexts);
                }
                else
                {
                    code.DebugControls.Continue();
                }
            }
        }

        return Task.CompletedTask;
    }
}
