/*
 * Menu entry that creates a new script by handing off to CodeNewCommand through the editor's
 * active command set.
 */
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Dialogs;
using RhinoCodeEditor.Tasks;

using Eto.Forms;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Keys.None binds no keyboard shortcut to this command.
/// </summary>
[CommandId("editor.newCodeByMenu", Keys.None, true)]
internal sealed class CodeNewByMenuCommand : WithEditorReadyNotEmbeddedCommand
{
    public CodeNewByMenuCommand()
    {
        Title = Rhino.UI.Localization.LocalizeString( "New", 252);
        Description = Rhino.UI.Localization.LocalizeString( "Create new script", 253);
    }

    public override Task ExecuteWith(RCE rce)
    {
        return rce.ActiveCommands.Execute<CodeNewCommand>();
    }
}
