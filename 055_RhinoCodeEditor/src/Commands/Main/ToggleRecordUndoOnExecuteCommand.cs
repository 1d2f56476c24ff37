/*
 * Subclasses the library command that toggles recording script runs as undoable operations. It
 * adds only the localized title, description and error text.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.toggleRecordUndoOnExec", CommandExposure.Public)]
public class ToggleRecordUndoOnExecuteCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ToggleRecordUndoOnExecuteCommand<TEditor> where TEditor : IMainEditor
{
    public ToggleRecordUndoOnExecuteCommand()
    {
        Title = Localization.LocalizeString("Toggle Record Script Run", 977);
        Description = Localization.LocalizeString("Enable or disable recording undo operation so changes made to document by script can be undone later", 978);
    }

    /// <summary>
    /// Localized error text reported when the toggle fails.
    /// </summary>
    protected override string GetErrorMessage() =>
        Localization.LocalizeString("Error Toggling Record Undo On Execute", 979);
}
