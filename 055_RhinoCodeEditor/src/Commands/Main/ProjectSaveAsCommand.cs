/*
 * Saves the current project under a new location through the shared save-as command, supplying the
 * storage-site theme and the localized prompt and error text.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands.Main;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.UI;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.projectSaveAs", CommandExposure.Public)]
    public class ProjectSaveAsCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProjectSaveAsCommand<
        TEditor,
        Window>, IWindowCommand where TEditor : IMainEditor
    {
        public ProjectSaveAsCommand()
        {
            Title = Localization.LocalizeString("Save Project As", 1164);
            Description = Localization.LocalizeString("Save current project as", 1165);
        }

        protected override StorageSiteTheme GetStorageSiteTheme()
        {
            // Uses the same theme source as the other project commands here, so their storage-site
            // pickers share one look.
            return ThemeRegistry.Service.GetStorageSiteTheme();
        }

        protected override string GetSaveAsPrompt(IProject a)
        {
            return Localization.LocalizeString("Save Project As", 1166);
        }

        /// <summary>
        /// The title handed to save-as is the project's own name, not localized; for example, a
        /// project named Demo gives Demo.
        /// </summary>
        protected override string GetSaveAsTitle(IProject project)
        {
            return project.Identity.Name;
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Saving Project As", 1167);
        }
    }
}
