/*
 * Registers the editor's copy command with a fixed keyboard shortcut and localized labels. It
 * supplies the clipboard and error-message hooks of the generic base command. Execute is
 * overridden to return the task from MacHelpers.MacCopy, so the base class's own execution logic
 * is not used here.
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

[CommandIdentity("editor.copySelected")]
public class CodeCopyTextCommand : Rhino.Runtime.Code.Editor.Commands.CodeCopyTextCommand<IEditor>, IKeyboardCommand
{
    /// <summary>
    /// Get-only and set once at construction: the modifier from UI.Extensions combined with C, so
    /// it never changes while the command is in use.
    /// </summary>
    public Keys Shortcut
    {
        get;
    } = UI.Extensions.Modifier | Keys.C;


    public CodeCopyTextCommand()
    {
        Title = Localization.LocalizeString("Copy", 176);
        Description = Localization.LocalizeString("Copy selected text", 177);
    }

    public override Task Execute(CancellationToken token) => MacHelpers.MacCopy();

    /// <summary>
    /// Routes copied text through Utilities.CopyText rather than writing to the clipboard directly.
    /// </summary>
    protected override void CopyToClipboard(string text)
    {
        Utilities.CopyText(text);
    }

    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString("Error Copying Text", 643);
    }
}
