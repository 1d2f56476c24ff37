/*
 * Reverts the current script by calling Load on it, which reloads it from storage when it has
 * storage. A script that has never been stored gets a warning instead.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.revertCode", Keys.None, true, true)]
sealed class CodeRevertCommand : WithCodeWriteCommand
{
    public CodeRevertCommand()
    {
        Title = Localization.LocalizeString("Revert", 285);
        Description = Localization.LocalizeString("Revert active script to last saved", 286);
    }

    public override Task ExecuteWith(RCE rce)
    {
        var item = rce.GetModel().Codes.Current;

        if (item?.Code is { } code)
        {
            // Without storage there is nothing to reload from, so the user is warned rather than
            // left with a silent no-op.
            if (code.HasStorage)
                code.Load();
            else
                rce.NotifyWarning(Localization.LocalizeString("Script is not stored yet", 287));
        }

        return Task.CompletedTask;
    }
}
