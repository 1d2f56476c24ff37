/*
 * Closes scripts in the editor and asks about saving any that have unsaved changes. ExecuteWith
 * picks one target in this order: a code id passed as arguments, then an open preview, which is
 * cleared, then the current unlocked script, and otherwise it closes the editor itself. A script
 * is closed through a bound command when one exists, or else through PromptSaveCloseAsync. That
 * method and PromptSaveCloseAllAsync both use PromptSaveBeforeCloseAsync to turn the user's answer
 * into a Result. A script is removed from the model only on SaveSuccess or CloseSkipped, and every
 * other outcome leaves it open.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Editor.Aspects;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Utilities;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.closeCode", Keys.W, true, true)]
internal sealed class CodeCloseCommand : WithCodeCommand,
    ICommandWithArgs<CodeIdArgs>
{
    /// <summary>
    /// Turns the answer to the save question into a Result. Yes saves through CodeSaveCommand, No
    /// gives CloseSkipped, and any other answer gives CloseCanceled.
    /// </summary>
    public static async Task<CodeCloseCommand.Result> PromptSaveBeforeCloseAsync(RCE rce, Code code, StorageStatus storedStatus)
    {
        DialogResult saveResult = rce.PromptQuestion(string.Format(Localization.LocalizeString("Save changes to {0}?", 627), (object)code.Title), Localization.LocalizeString("Save Script Changes?", 628), MessageBoxType.Question, true, true);
        switch (saveResult)
        {
            case DialogResult.Yes:
                // The save outcome is cast by value into Result, so this relies on its numbering
                // lining up with Result's members.
                return (CodeCloseCommand.Result)await CodeSaveCommand.SaveScriptAsync(rce, code, storedStatus);
            case DialogResult.No:
                return CodeCloseCommand.Result.CloseSkipped;
            default:
                return CodeCloseCommand.Result.CloseCanceled;
        }
    }

    public static async Task PromptSaveCloseAllAsync(RCE rce, bool keepActive)
    {
        // Ids are collected here and removed in one call after the loop, so the collection being
        // enumerated is not changed during the loop.
        HashSet<Guid> remove = new HashSet<Guid>();
        var current = rce.GetModel().Codes.Current;
        // With no codes there is nothing to keep, so keepActive becomes false and the restore step
        // after the loop is skipped.
        keepActive &= rce.GetModel().Codes.HasCodes;
        foreach (ICodeItemEx c in (IEnumerable<CodeItem>)rce.GetModel().Codes)
        {
            // This is a reference comparison. When keepActive is set only the active item is
            // skipped, and otherwise every item is a candidate.
            if (!keepActive || (object)c != (object)current)
            {

                Code code = c.Code;
                StorageStatus status = code.StoredStatus;
                // Statuses ordered at or below Modified in the enum count as unsaved and get a
                // prompt. Any other status is closed without asking.
                bool changed = status <= StorageStatus.Modified;
                if (changed)
                {
                    // Each unsaved script becomes current before its prompt, which moves the
                    // current selection. That is why the selection is restored after the loop.
                    rce.GetModel().Codes.TrySetCurrent(code.Id);
                    // A cancel outcome only spares this script. The loop goes on, so one Cancel
                    // does not stop the other scripts from closing.
                    switch (await CodeCloseCommand.PromptSaveBeforeCloseAsync(rce, code, status))
                    {
                        case CodeCloseCommand.Result.SiteStorageCanceled:
                            continue;
                        case CodeCloseCommand.Result.SaveCanceled:
                            continue;
                        case CodeCloseCommand.Result.CloseCanceled:
                            continue;
                        case CodeCloseCommand.Result.SaveSuccess:
                        case CodeCloseCommand.Result.CloseSkipped:
                            remove.Add(code.Id);
                            continue;
                        default:
                            continue;
                    }
                }
                else
                    remove.Add(code.Id);
            }
        }
        // Puts back the tab that was active before the prompts changed the current selection.
        if (keepActive)
            rce.GetModel().Codes.TrySetCurrent(current.Code.Id);
        // Scripts whose prompt ended in a cancel outcome are not in the set, so they stay open.
        rce.GetModel().Codes.Remove((IEnumerable<Guid>)remove);
    }

    /// <summary>
    /// Handles a single script the same way. An unchanged script is removed at once, and a changed
    /// one only after a successful save or an explicit No.
    /// </summary>
    public static async Task PromptSaveCloseAsync(RCE rce, Code code)
    {
        StorageStatus storedStatus = code.StoredStatus;
        bool changed = storedStatus <= StorageStatus.Modified;
        if (changed)
        {
            switch (await CodeCloseCommand.PromptSaveBeforeCloseAsync(rce, code, storedStatus))
            {
                case CodeCloseCommand.Result.SiteStorageCanceled:
                    return;
                case CodeCloseCommand.Result.SaveCanceled:
                    return;
                case CodeCloseCommand.Result.CloseCanceled:
                    return;
                case CodeCloseCommand.Result.SaveSuccess:
                case CodeCloseCommand.Result.CloseSkipped:
                    rce.GetModel().Codes.Remove(code.Id);
                    return;
                default:
                    return;
            }
        }
        else
            rce.GetModel().Codes.Remove(code.Id);
    }

    /// <summary>
    /// SaveSuccess and CloseSkipped let the caller remove the script, and the other three outcomes
    /// keep it open.
    /// </summary>
    public enum Result
    {
        SiteStorageCanceled,
        SaveCanceled,
        SaveSuccess,
        CloseSkipped,
        CloseCanceled,
    }

    public CodeCloseCommand()
    {
        this.Title = Localization.LocalizeString("Close", 241);
        this.Description = Localization.LocalizeString("Close active script", 242);
        this.HandlesBoundCommand = true;
    }

    public override async Task ExecuteWith(RCE rce)
    {
        // Arguments come in through Execute(CodeIdArgs). When they are present they decide the
        // target alone, and nothing is closed if the id is not found or the item is locked.
        if ((ICommandWithArgs<CodeIdArgs>)this is { Arguments: var arguments }
            && arguments.HasValue)
        {
            if (rce.GetModel().Codes.TryFind(arguments.Value.TargetCodeId, out ICodeItemEx item)
                && !item.Locked)
                await CloseCode(rce, item.Code);
            return;
        }

        // A preview is dropped without any save prompt.
        if (rce.GetModel().Codes.HasPreview)
        {
            rce.GetModel().Codes.Preview = null;
        }
        else if (rce.GetModel().Codes.Current is { Locked: false } current)
        {
            await CloseCode(rce, current.Code);
        }
        else
        {
            // When there is no current script, or it is locked, the whole editor is closed
            // instead.
            await rce.ActiveCommands.Execute<CloseEditorCommand>();
        }
    }

    /// <summary>
    /// When a bound command exists, it takes the code wrapped in CommandArgs in place of the save
    /// prompt. Its exceptions are logged and shown to the user, not rethrown.
    /// </summary>
    private async Task CloseCode(RCE rce, Code code)
    {
        if (this.HasBoundCommand)
        {
            try
            {
                await this.BoundCommand!.ExecuteWithArgs(rce, new CommandArgs(code));
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error closing code on bound command | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error closing script", 493));
            }
        }
        else
            await CodeCloseCommand.PromptSaveCloseAsync(rce, code);
    }

    CodeIdArgs? ICommandWithArgs<CodeIdArgs>.Arguments { get; set; }

    public void Execute(CodeIdArgs args)
    {
        // ArgsProvider supplies the arguments around this call, so ExecuteWith can read them
        // through the ICommandWithArgs interface.
        using (new ArgsProvider<CodeIdArgs>((ICommandWithArgs<CodeIdArgs>)this, args))
            this.Execute();
    }
}
