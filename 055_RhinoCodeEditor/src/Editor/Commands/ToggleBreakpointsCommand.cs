/*
 * Switches the current code's breakpoints between active and inactive, and renames itself Enable
 * or Disable Breakpoints to match. UpdateState sets both Enabled and the title, while ExecuteWith
 * reads AreActive again when it runs and flips that state.
 */
namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleBreakpoints")]
internal sealed class ToggleBreakpointsCommand : WithCodeCommand
{
#region Properties

    public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange
                                                                  | StateScope.ActiveCodeChange
                                                                  | StateScope.PreviewChanged
                                                                  | StateScope.CodeDebuggerBreakpointsChange;

#endregion

    public ToggleBreakpointsCommand()
    {
        Title = Localization.LocalizeString("Toggle Breakpoints", 25);
        // Description repeats Title here, and UpdateState keeps the two equal when it renames the
        // command.
        Description = Title;
    }

    public override Task ExecuteWith(RCE rce)
    {
        var code = rce.GetModel().Codes.Current?.Code;

        if (code is not null && code.HasDebugControls)
        {
            var controls = code.DebugControls;

            // Active breakpoints are deactivated and inactive ones activated, so running the
            // command twice brings back the first state.
            if (controls.Breakpoints.AreActive(code))
            {
                controls.Breakpoints.Deactivate(code);
            }
            else
            {
                controls.Breakpoints.Activate(code);
            }
        }

        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        var code = rce.GetModel().Codes.Current?.Code;

        if (code is not null && code.HasDebugControls)
        {
            var controls = code.DebugControls;

            // The command is enabled only when the code has at least one break location.
            Enabled = controls.Breakpoints.WhereBreaks(code).Any();

            // Title is recomputed only while the command is enabled; while it is disabled, the
            // last text stays. For example, active breakpoints give Disable Breakpoints, which
            // matches what ExecuteWith will do.
            if (Enabled)
            {
                var deactivate = controls.Breakpoints.AreActive(code);

                Title = deactivate
                      ? Localization.LocalizeString("Disable Breakpoints", 733)
                      : Localization.LocalizeString("Enable Breakpoints", 734);

                Description = Title;
            }
        }
        else
        {
            // No current code, or no debug controls, disables the command and leaves Title as it
            // was.
            Enabled = false;
        }
    }
}
