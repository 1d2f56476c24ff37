using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Toggle between hierarchy of types only or members, properties, etc.
/// </summary>
/// <typeparam name="TEditor">The type of the editor.</typeparam>
[CommandIdentity("editor.toggleHelpTypesOnly", default(CommandExposure))]
public class HelpToggleTypesOnlyCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.HelpToggleTypesOnlyCommand<TEditor>
    where TEditor : IEditor
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HelpToggleTypesOnlyCommand{TEditor}"/> class.
    /// </summary>
    public HelpToggleTypesOnlyCommand()
    {
        // Title and description are set in the constructor so the base command exposes localized
        // text; the numeric argument is the localization string id paired with the English
        // fallback, so changing the English text alone does not change the id.
        this.Title = Localization.LocalizeString("Toggle Types Only (Help Panel)", 1071);
        this.Description = Localization.LocalizeString("Toggle expanding hierarchy tree down to types only", 1215);
    }

    /// <summary>
    /// Gets the error message specific to the derived implementation.
    /// </summary>
    /// <returns>The error message if there is an exception.</returns>
    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Types Only", 1216);
}
