/*
 * Opens the language options dialog for the language of the current script, using the
 * Application+Comma shortcut. It completes synchronously and does nothing when there is no current
 * item or its code has no language.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Dialogs;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.languageOptions", Keys.Application | Keys.Comma, true, true)]
sealed class CodeOptionsCommand : WithCodeCommand
{
    public CodeOptionsCommand()
    {
        Title = Localization.LocalizeString("Language Options", 271);
        Description = Localization.LocalizeString("Open language options dialog", 272);
    }

    public override Task ExecuteWith(RCE rce)
    {
        _ = rce.ActiveState;
        var current = rce.GetModel().Codes.Current;

        // The type pattern rejects a null current item and binds the language in one step. The
        // language's Id tells the dialog which options to show.
        if (current?.Code.Language is ILanguage l)
            LanguageOptionsDialog.ShowDialog(rce, l.Id);

        return Task.CompletedTask;
    }
}
