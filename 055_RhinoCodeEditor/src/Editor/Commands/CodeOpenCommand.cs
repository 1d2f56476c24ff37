/*
 * Asks the user for a storage site that can open scripts and loads an entry from it. It then waits
 * for that entry's language to be ready and adds the entry after the current tab.
 */
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.openCode", Keys.O, true, true)]
internal sealed class CodeOpenCommand : WithEditorReadyNotEmbeddedCommand
{
    public CodeOpenCommand()
    {
        this.Title = Localization.LocalizeString("Open", 260);
        this.Description = Localization.LocalizeString("Open Script", 261);
    }

    public override async Task ExecuteWith(RhinoCodeEditor.RCE rce)
    {
        var vm = rce.GetModel();
        if (vm is null)
            return;

        var site = await vm.Prompts.SelectStorageSiteWhereCanOpen<Form>();
        // A null site or a failed TryLoadCode ends the command without any message.
        if (site is not null && TryLoadCode(rce, site, out StorageEntry entry))
        {
            // If the language does not become ready, the user is told it is missing and nothing is
            // added.
            if (await vm.Prompts.WaitLanguageReadyAsync(entry))
            {
                try
                {
                    // Exceptions raised while adding are logged and shown to the user.
                    vm.Codes.TryAddAfterCurrent(entry);
                }
                catch (System.Exception ex)
                {
                    RhinoCode.Logger.Error($"Error opening code | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error opening script", 363));
                }
            }
            else
                rce.NotifyMissingLanguage(entry.LanguageSpec);
        }
    }
}
