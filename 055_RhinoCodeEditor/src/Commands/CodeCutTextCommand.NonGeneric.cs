/*
 * Registers the editor's cut command the same way as the copy command: a fixed shortcut, localized
 * labels and the base class's clipboard and error-message hooks. Execute is overridden to return
 * MacHelpers.MacCut's task, so the base execution logic is not used here.
 */
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.UI;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.cutSelected")]
public class CodeCutTextCommand : Rhino.Runtime.Code.Editor.Commands.CodeCutTextCommand<IEditor>, IKeyboardCommand
{
    /// <summary>
    /// Get-only, fixed at construction as the UI.Extensions modifier combined with X.
    /// </summary>
    public Keys Shortcut
    {
        get;
    } = UI.Extensions.Modifier | Keys.X;

    public CodeCutTextCommand()
    {
        Title = Localization.LocalizeString("Cut", 178);
        Description = Localization.LocalizeString("Cut selected text", 179);
    }

    public override Task Execute(CancellationToken token) => MacHelpers.MacCut();

    /// <summary>
    /// Cut uses the same clipboard routine as copy, Utilities.CopyText, so both commands put text
    /// on the clipboard the same way.
    /// </summary>
    protected override void CopyToClipboard(string text)
    {
        Utilities.CopyText(text);
    }

    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString("Error Cutting Text", 642);
    }
}
