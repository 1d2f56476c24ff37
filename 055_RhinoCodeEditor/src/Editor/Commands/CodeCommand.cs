/*
 * Defines three editor commands on code files. Activation takes a code id as an argument and makes
 * that code current. Clearing recents asks for confirmation before resetting the active state's
 * recent list, and it stays disabled while that list is empty. Close-all hands off to the shared
 * prompt-save-and-close routine and is locked when the editor runs embedded. Each command does its
 * work in ExecuteWith and returns either a completed task or the task it delegated to.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Editor.Commands;

#region Command Activate

/// <summary>
/// Activate a code file by specified CodeId.
/// </summary>
[CommandId(Id, Keys.None, true, false)]
sealed class CodeActivateCommand : WithCodeCommand, ICommandWithArgs<CodeIdArgs>
{
    public new const string Id = $"editor.activateCode";

    CodeIdArgs? ICommandWithArgs<CodeIdArgs>.Arguments { get; set; }

    public void Execute(CodeIdArgs args)
    {
        // The parameterless Execute runs inside a using scope around an ArgsProvider built from
        // this command and args; ExecuteWith then reads the input from Arguments.
        using (new ArgsProvider<CodeIdArgs>(this, args))
        {
            Execute();
        }
    }

    public override StateScope StateScope { get; protected set; } = StateScope.None;

    public override Task ExecuteWith(RCE rce)
    {
        // With no arguments set the command does nothing; whatever TrySetCurrent returns is
        // discarded.
        if (((ICommandWithArgs<CodeIdArgs>)this).Arguments is { } input)
        {
            rce.GetModel().Codes.TrySetCurrent(input.TargetCodeId);
        }

        return Task.CompletedTask;
    }
}
#endregion

#region Command Clear Recents

/// <summary>
/// Clear recent codes. Codes that were not previously activated, thus not added to workspace.
/// </summary>
[CommandId(Id)]
sealed class CodeClearRecentsCommand : WithEditorReadyNotEmbeddedCommand
{
    public new const string Id = $"editor.clearRecentCodes";

    #region Constructors

    public CodeClearRecentsCommand()
    {
        Title = Localization.LocalizeString("Clear Recents", 239);
        Description = Localization.LocalizeString("Clear list of recently opened scripts", 240);
    }

    #endregion

    #region Overrides

    public override StateScope StateScope { get; protected set; } =
          StateScope.CurrentStateChange
        | StateScope.ActiveCodeChange
        | StateScope.WorkspaceChanged;

    #endregion

    #region Methods

    public override Task ExecuteWith(RCE rce)
    {
        var msg = Localization.LocalizeString("Are you sure you want to clear recent codes?", 486);
        // Recents are cleared only on a Yes answer; any other dialog result leaves them in place
        // and still completes the task.
        if (rce.PromptQuestion(msg) == DialogResult.Yes)
        {
            rce.ActiveState.ResetRecentCodes();
        }
        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        // The AND keeps any disablement from the base update, and it also disables the command
        // when there are no recent codes to clear.
        Enabled &= rce.ActiveState.HasRecentCodes;
    }

    #endregion
}
#endregion

#region Command Close All

[CommandId(Id)]
sealed class CodeCloseAllCommand : WithCodeCommand
{
    public new const string Id = $"editor.closeAllCodes";

    #region Constructors

    public CodeCloseAllCommand()
    {
        Title = Localization.LocalizeString("Close All", 625);
        Description = Localization.LocalizeString("Close all open tabs", 626);
    }

    #endregion

    public override Task ExecuteWith(RCE rce)
    {
        // Returns the shared routine's task directly, so the command finishes only when the
        // prompting and closing finish.
        return CodeCloseCommand.PromptSaveCloseAllAsync(rce);
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);

        // In embedded mode the base result is overridden after it is computed: the command is
        // locked and its state scope is cleared.
        if (rce.LaunchOptions.Embedded)
        {
            IsLocked = true;
            StateScope = StateScope.None;
        }
    }
}
#endregion
