/*
 * Adds a clone of the active script as a new entry right after the current one. With no current
 * script it does nothing.
 */
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.duplicateCode", Keys.None, true, true)]
internal sealed class CodeDuplicateCommand : WithCodeCommand
{
    public CodeDuplicateCommand()
    {
        this.Title = Localization.LocalizeString("Duplicate", 248);
        this.Description = Localization.LocalizeString("Duplicate active script as new", 249);
    }

    public override Task ExecuteWith(RCE rce)
    {
        ICodeItemEx current = rce.GetModel().Codes.Current;
        if (current is not null)
            rce.GetModel().Codes.TryAddAfterCurrent(current.Code.Clone(), AddOptions.New());
        return Task.CompletedTask;
    }
}
