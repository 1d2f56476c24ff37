/*
 * Adapts the library's add-current-code command for editors that implement IMainEditor. It
 * supplies only localized text: the constructor sets the title and description, and
 * GetErrorMessage gives the failure text.
 */
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.Aspects;
using Localization = Rhino.UI.Localization;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Adds the current code from the branch to a project.
/// </summary>
[CommandIdentity("editor.projectAddCode")]
public class ProjectAddCurrentCodeCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProjectAddCurrentCodeCommand<TEditor>
    where TEditor : IMainEditor
{
    public ProjectAddCurrentCodeCommand() : base()
    {
        Title = Localization.LocalizeString("Add To Project", 1128);
        Description = Localization.LocalizeString("Add script to active project", 1129);
    }
    
    /// <inheritdoc />
    protected override string GetErrorMessage()
    {
        // Only the wording is customized here; when the base command shows this message is left to
        // it.
        return Localization.LocalizeString("Error Adding Project Script", 1130);
    }
}
