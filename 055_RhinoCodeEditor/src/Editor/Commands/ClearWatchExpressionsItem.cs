/*
 * Clears the expressions from the console's watch view when run, and stays disabled while the
 * editor state is Running or Executed.
 */
namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.clearWatchExpressions")]
internal sealed class ClearWatchExpressionsItem : BaseCommand
{
#region Properties

    public override OptionsScope OptionsScope { get; protected set; }

    public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange;

#endregion

    public ClearWatchExpressionsItem()
    {
        Title = Localization.LocalizeString("Remove All Watch Expressions", 731);
        Description = Localization.LocalizeString("Remove watch expressions from Watch panel", 732);
    }

    public override void UpdateOptions(RCE rce)
    {
    }

    /// <summary>
    /// A single direct call does the work, so a completed task is returned.
    /// </summary>
    public override Task ExecuteWith(RCE rce)
    {
        rce.Console.VariableWatch.DebugView.RemoveExpressions();
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        var state = rce.ActiveState.CurrentState;

        // Every other state, debugging included, leaves the command enabled.
        if (state is EditorState.Running or EditorState.Executed)
        {
            Enabled = false;
            return;
        }

        Enabled = true;
    }
}
