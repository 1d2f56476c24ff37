/*
 * Steps over the next instruction of the current code when run, using the item's locked contexts
 * if there are any, and is disabled once the debugger frame reports completion.
 */
namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.debugStepOver", Keys.F10, false)]
internal sealed class DebugStepOverCommand : WithDebugCodeCommand
{
#region Constructors

    public DebugStepOverCommand()
    {
        Title = Localization.LocalizeString("Step Over", 15);
        Description = Localization.LocalizeString("Step over next instruction", 16);
    }

#endregion

    public override Task ExecuteWith(RCE rce)
    {
        var item = rce.GetModel().Codes.Current;

        if (item is not null)
        {
            var code = item.Code;

            if (code.HasDebugControls)
            {
                // A non-empty LockedContexts goes to StepOverWith; an empty one uses plain
                // StepOver.
                if (item.LockedContexts.Count > 0)
                {
                    code.DebugControls.StepOverWith(item.LockedContexts);
                }
                else
                {
                    code.DebugControls.StepOver();
                }
            }
        }

        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        // Base runs first, and the &= below can only turn its result off, never on.
        base.UpdateState(rce);

        var frame = rce.ActiveState.CurrentChange.Code.DebuggerFrame;

        // A null frame keeps the base result; a frame whose Event is Completed disables the
        // command.
        if (frame is not null)
        {
            Enabled &= frame.Event != Rhino.Runtime.Code.Execution.ExecEvent.Completed;
        }
    }
}
