/*
 * Collapses the expanded entries of the console's watch view when run; whether it is enabled
 * depends on the editor state and, outside debugging, on whether the watch view has any entries.
 */
namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.collapseWatchTray")]
internal sealed class CollapseWatchTrayCommand : BaseCommand
{
#region Properties

    public override OptionsScope OptionsScope { get; protected set; }

    public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange;

#endregion

    public CollapseWatchTrayCommand()
    {
        Title = Localization.LocalizeString("Collapse Variables (Watch)", 718);
        Description = Localization.LocalizeString("Collapse expanded watch variables or results", 719);
    }

    public override void UpdateOptions(RCE rce)
    {
    }

    public override Task ExecuteWith(RCE rce)
    {
        // Passing false to ToggleExpanded collapses the watch entries rather than expanding them.
        rce.Console.VariableWatch.DebugView.ToggleExpanded(false);
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        var state = rce.ActiveState.CurrentState;

        switch (state)
        {
            // Running or Executed always disables the command, DebuggingCode always enables it
            // whatever the count, and any other state enables it only when Count is above zero, so
            // an empty watch view disables it.
            case EditorState.Running or EditorState.Executed:
                Enabled = false;
                return;
            case EditorState.DebuggingCode:
                Enabled = true;
                return;
            default:
                Enabled = rce.Console.VariableWatch.DebugView.Count > 0;
                break;
        }
    }
}
