/*
 * Registers the multi-author toggle for the main editor under its public command id, giving the
 * shared author-group toggle a localized title, description and error message while inheriting the
 * toggling itself unchanged.
 */
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.toggleProjectAuthors", CommandExposure.Public)]
    public class ProjectToggleAuthorsCommand<TEditor> : ProjectToggleAuthorGroupCommand<TEditor>
      where TEditor : IMainEditor
    {
        public ProjectToggleAuthorsCommand()
        {
            Title = Localization.LocalizeString("Toggle Multiple Authors", 1472);
            Description = Localization.LocalizeString("Toggle multi-select list of authors.", 1473);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Multiple Authors", 1474);
    }
}
