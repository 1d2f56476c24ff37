/*
 * Removes the current code's breakpoints through its debug controls when run, and enables itself
 * only when that code has debug controls and at least one break location.
 */
namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.clearBreakpoints")]
internal sealed class ClearBreakpointsCommand : WithCodeCommand
{
#region Properties

    public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange
                                                                  | StateScope.ActiveCodeChange
                                                                  | StateScope.PreviewChanged
                                                                  | StateScope.CodeDebuggerBreakpointsChange;

#endregion

    public ClearBreakpointsCommand()
    {
        Title = Localization.LocalizeString("Remove All Breakpoints", 7);
        Description = Localization.LocalizeString("Remove all breakpoints", 8);
    }

    public override Task ExecuteWith(RCE rce)
    {
        // Current is null when there is no current item, so the null-conditional gives null code
        // and the command does nothing.
        var code = rce.GetModel().Codes.Current?.Code;

        if (code is not null && code.HasDebugControls)
        {
            code.DebugControls.Breakpoints.RemoveBreakpoints(code);
        }

        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        var code = rce.GetModel().Codes.Current?.Code;

        if (code is not null)
        {
            // Both conditions must hold: debug controls exist and WhereBreaks returns at least one
            // location, with Any stopping at the first one found.
            Enabled = code.HasDebugControls
                   && code.DebugControls.Breakpoints.WhereBreaks(code).Any();
            return;
        }

        // With no current code the command is disabled.
        Enabled = false;
    }
}
