/*
 * Collapses the expanded entries of the console's variables view when run; whether it is enabled
 * depends on the editor state and, outside debugging, on whether the view has any entries.
 */
namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.collapseVariablesTray")]
internal sealed class CollapseVariablesTrayCommand : BaseCommand
{
#region Properties

    public override OptionsScope OptionsScope { get; protected set; }

    public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange;

#endregion

    public CollapseVariablesTrayCommand()
    {
        Title = Localization.LocalizeString("Collapse Variables", 716);
        Description = Localization.LocalizeString("Collapse expanded variables", 717);
    }

    public override void UpdateOptions(RCE rce)
    {
    }

    public override Task ExecuteWith(RCE rce)
    {
        // Passing false to ToggleExpanded collapses the entries rather than expanding them.
        rce.Console.Variables.DebugView.ToggleExpanded(false);
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        var state = rce.ActiveState.CurrentState;

        switch (state)
        {
            // Running or Executed always disables the command, DebuggingCode always enables it
            // whatever the count, and any other state enables it only when Count is above zero, so
            // an empty view disables it.
            case EditorState.Running or EditorState.Executed:
                Enabled = false;
                return;
            case EditorState.DebuggingCode:
                Enabled = true;
                return;
            default:
                Enabled = rce.Console.Variables.DebugView.Count > 0;
                break;
        }
    }
}
