/*
 * Deletes the active script's file from its storage site after the user confirms, then removes the
 * script from the open scripts.
 */
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.deleteCode", Keys.None, true, true)]
internal sealed class CodeDeleteCommand : WithCodeWriteCommand
{
    public CodeDeleteCommand()
    {
        this.Title = Localization.LocalizeString("Delete", 243);
        this.Description = Localization.LocalizeString("Delete active script", 244);
    }

    public override Task ExecuteWith(RCE rce)
    {
        var item = rce.GetModel().Codes.Current;
        if (item is not null)
        {
            var code = item.Code;
            // Read-only storage ends the command here with a warning, before any confirmation is
            // asked.
            if (code.Storage.IsReadOnly)
            {
                rce.NotifyWarning(Localization.LocalizeString("Script storage is read-only", 245));
                return Task.CompletedTask;
            }

            var filePath = code.Uri;
            // A script with no Uri has nothing to delete, so nothing happens and no question is
            // shown.
            if ((filePath is not null)
                && (rce.PromptQuestion(string.Format(Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 246), code.Title), MessageBoxType.Question, false, false) == DialogResult.Yes))
            {
                // The site is found by the storage's Uri, not the script's. If no site matches,
                // the command ends without any message.
                var site = RhinoCode.StorageSites.OfUri(code.Storage.Uri)
                    .FirstOrDefault();
                if (site is not null)
                {
                    try
                    {
                        // The script is removed only after Delete returns. If Delete throws, the
                        // script stays open and the error is logged and shown.
                        site.Delete(filePath);
                        rce.GetModel().Codes.Remove(code.Id);
                    }
                    catch (System.Exception ex)
                    {
                        RhinoCode.Logger.Error($"Error deleting file {filePath}| {ex}");
                        rce.NotifyError(Localization.LocalizeString("Error deleting file", 247));
                    }
                }
            }
        }
        return Task.CompletedTask;
    }
}
