/*
 * Renames the current script through a modal dialog whose view model produces a new script
 * description. If that result has an absolute URI and the code is already stored at a URI, the
 * storage site that owns the old URI moves it. Otherwise only the editor title changes. Exceptions
 * raised after the dialog closes are logged and shown as an error notification instead of
 * propagating. The command is enabled only when no preview is shown, no group is executing and the
 * current item is not read-only.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Components;
using Command = RhinoCodeEditor.Command;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.renameCode", Keys.None, true, true)]
sealed class CodeRenameCommand : WithEditorReadyCommand
{
    public override StateScope StateScope { get; protected set; } =
           StateScope.CurrentStateChange |
           StateScope.ActiveCodeChange |
           StateScope.PreviewChanged |
           StateScope.CodeReadonlyChange |
           StateScope.CodeStorageChange;

    public CodeRenameCommand()
    {
        Title = Localization.LocalizeString("Rename", 275);
        Description = Localization.LocalizeString("Rename active script", 276);
    }

    public override Task ExecuteWith(RCE rce)
    {
        var model = rce.GetModel();
        if (model is null) return Task.CompletedTask;

        var code = model.Codes.Current?.Code;
        if (code is not null)
        {
            // The view model is disposed when the method returns, after both the dialog and the
            // rename have used it.
            using var vm = new ScriptRenameVM(code.Language.Id, code);

            var dialog = new EditorRenameDialog(rce, vm);
            dialog.ThemeBinding.Bind(UI.ThemeRegistry.Service, r => r.CurrentTheme);
            dialog.ShowModal();
            if (dialog.Canceled)
                return Task.CompletedTask;

            try
            {
                var script = vm.GetScript();

                var newUri = script.Uri;

                // Unsaved scripts, and dialog results without an absolute URI, take the title-only
                // branch.
                if (newUri?.IsAbsoluteUri == true && code.HasStorage && code.Storage.Uri is { } oldUri)
                {
                    // If no storage site recognises the old URI, the rename falls back to a title
                    // change instead of failing.
                    var site = RhinoCode.StorageSites.OfUri(oldUri).FirstOrDefault();
                    if (site is not null)
                        site.Move(oldUri, newUri);
                    else
                        code.Title = script.Title;
                }
                else
                {
                    code.Title = script.Title;
                }

                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error renaming script {code.Storage.Uri} -> \"{vm.ScriptTitle}\" | {e}");
                rce.NotifyError(Localization.LocalizeString("Error Renaming Script", 36));
            }
        }

        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);

        var state = rce.ActiveState;
        // Enabled is ANDed with the base result, so any of these conditions can disable the
        // command but none can enable it.
        Enabled = Enabled &&
                  !rce.GetModel().Codes.HasPreview &&
                  !state.IsGroupExecuting &&
                  rce.GetModel().Codes.Current is { ReadOnly: false };
    }
}
