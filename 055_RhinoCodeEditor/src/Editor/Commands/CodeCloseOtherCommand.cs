/*
 * Closes every open script except the active one, asking about unsaved changes, by calling the
 * shared close-all routine with keepActive set.
 */
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.closeOtherCodes", Keys.None, true, true)]
internal sealed class CodeCloseOtherCommand : WithCodeCommand
{
    public CodeCloseOtherCommand()
    {
        this.Title = Localization.LocalizeString("Close Others", 629);
        this.Description = Localization.LocalizeString("Close all open tabs other than active tab", 630);
    }

    public override Task ExecuteWith(RCE rce)
    {
        return CodeCloseCommand.PromptSaveCloseAllAsync(rce, true);
    }
}
