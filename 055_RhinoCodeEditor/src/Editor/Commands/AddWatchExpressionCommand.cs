/*
 * Adds a new watch expression to the watch view of the console's variable watch panel when run,
 * and is disabled while the editor state is Running or Executed.
 */
namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.addWatchExpression")]
internal sealed class AddWatchExpressionCommand : BaseCommand
{
#region Properties

    public override OptionsScope OptionsScope { get; protected set; }

    public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange;

#endregion

    public AddWatchExpressionCommand()
    {
        Title = Localization.LocalizeString("Add New Watch Expression", 729);
        Description = Localization.LocalizeString("Add new expression to Watch panel", 730);
    }

    public override void UpdateOptions(RCE rce)
    {
    }

    /// <summary>
    /// The work is a single direct call, so an already completed task is returned.
    /// </summary>
    public override Task ExecuteWith(RCE rce)
    {
        rce.Console.VariableWatch.DebugView.AddWatchExpression();
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        var state = rce.ActiveState.CurrentState;

        // Running and Executed disable the command, and every other state enables it.
        if (state is EditorState.Running or EditorState.Executed)
        {
            Enabled = false;
            return;
        }

        Enabled = true;
    }
}
