/*
 * Shows the current script's file in the system file browser. Only codes with storage are acted
 * on. A storage URI that is not a local file produces a warning instead. UpdateState disables the
 * command when the current item has no storage, matching the guard in ExecuteWith.
 */
using System;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Components;
using Command = RhinoCodeEditor.Command;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.revealCode", Keys.None, true, true)]
sealed class CodeRevealCommand : WithCodeCommand
{
    public override StateScope StateScope { get; protected set; } =
           StateScope.CurrentStateChange |
           StateScope.ActiveCodeChange |
           StateScope.PreviewChanged |
           StateScope.CodeStorageChange;

    public CodeRevealCommand()
    {
        Title = Localization.LocalizeString("Reveal in Finder", 280);
        Description = Localization.LocalizeString("Reveal active script in finder", 281);
    }

    public override Task ExecuteWith(RCE rce)
    {
        var item = rce.GetModel().Codes.Current;

        if (item is not null && item.Code.HasStorage)
        {
            // ToPath converts the file URI to a local path before it is passed to the file
            // browser.
            if (item.Code.Storage.Uri.IsFile)
                Components.Utilities.OpenFileBrowser(item.Code.Storage.Uri.ToPath());
            else
                rce.NotifyWarning(Localization.LocalizeString("Script is not stored in a local file", 284));
        }

        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);

        Enabled = Enabled &&
                  rce.GetModel().Codes.Current?.Code is { HasStorage: true };
    }
}
