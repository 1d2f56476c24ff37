/*
 * Registers the editor's paste command with a fixed shortcut and localized labels. Clipboard text
 * is read through Utilities.GetCopiedText, the reading counterpart of the Utilities.CopyText call
 * that copy and cut use. Execute is overridden to return MacHelpers.MacPaste's task, so the base
 * execution logic is not used here.
 */
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.UI;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.pasteClipboard")]
public class CodePasteTextCommand : Rhino.Runtime.Code.Editor.Commands.CodePasteTextCommand<IEditor>, IKeyboardCommand
{
    /// <summary>
    /// Get-only, fixed as the UI.Extensions modifier combined with V.
    /// </summary>
    public Keys Shortcut
    {
        get;
    } = UI.Extensions.Modifier | Keys.V;


    public CodePasteTextCommand()
    {
        Title = Localization.LocalizeString("Paste", 180);
        Description = Localization.LocalizeString("Paste clipboard text", 181);
    }

    public override Task Execute(CancellationToken token) => MacHelpers.MacPaste();

    /// <summary>
    /// Supplies the text to paste; whatever GetCopiedText returns, including an empty or null
    /// value, is handed back to the base class unchanged.
    /// </summary>
    protected override string GetClipboardText()
    {
        return Utilities.GetCopiedText();
    }

    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString("Error Pasting Text", 644);
    }
}
