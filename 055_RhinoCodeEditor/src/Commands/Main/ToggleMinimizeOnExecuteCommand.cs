/*
 * Subclasses the library command that toggles minimizing the editor while a script runs. It keeps
 * the base behavior and adds only the localized title, description and error text.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.toggleMinimizeOnExec", CommandExposure.Public)]
public class ToggleMinimizeOnExecuteCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ToggleMinimizeOnExecuteCommand<TEditor> where TEditor : IMainEditor
{
    public ToggleMinimizeOnExecuteCommand()
    {
        Title = Localization.LocalizeString("Toggle Minimize Editor When Running", 974);
        Description = Localization.LocalizeString("Enable or disable minimizing editor when running script to allow interaction with main user interface", 975);
    }

    /// <summary>
    /// Localized error text reported when the toggle fails.
    /// </summary>
    protected override string GetErrorMessage() =>
        Localization.LocalizeString("Error Toggling Minimize On Execute", 976);
}
