/*
 * Gives the editor's select-all command a fixed shortcut, localized labels and an error message.
 * Because Execute is not overridden, selecting the text is left entirely to the generic base
 * command.
 */
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.selectAll")]
public class CodeSelectTextCommand : Rhino.Runtime.Code.Editor.Commands.CodeSelectTextCommand<IEditor>,
                                                 IKeyboardCommand
{
    /// <summary>
    /// Get-only, fixed as the UI.Extensions modifier combined with A.
    /// </summary>
    public Keys Shortcut
    {
        get;
    } = UI.Extensions.Modifier | Keys.A;


    public CodeSelectTextCommand()
    {
        Title = Localization.LocalizeString("Select All", 174);
        Description = Localization.LocalizeString("Select all the text", 175);
    }

    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString("Error Selecting Text", 645);
    }
}
