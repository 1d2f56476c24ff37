/*
 * Expires the compile cache of the current script. The null-conditional chain makes this a no-op
 * when there is no current script or it has no code.
 */
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.expireCodeCache", Keys.None, true, true)]
internal sealed class CodeExpireCacheCommand : WithCodeCommand
{
    public CodeExpireCacheCommand()
    {
        this.Title = Localization.LocalizeString("Expire Code Cache", 354);
        this.Description = Localization.LocalizeString("Expired current code's compile cache", 396);
    }

    public override Task ExecuteWith(RCE rce)
    {
        rce.GetModel().Codes.Current?.Code?.ExpireCache();
        return Task.CompletedTask;
    }
}
