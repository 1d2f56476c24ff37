/*
 * Closes the active project through the shared close command, supplying the Eto window type, the
 * storage-site theme and the localized prompts the close flow may show. The overrides give
 * question and caption text for three save cases: ordinary unsaved changes, a project file changed
 * outside the editor, and one deleted outside the editor. They also supply the site and save
 * prompts used when picking where to write.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Commands.Main;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.UI;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.projectClose", CommandExposure.Public)]
    public class ProjectCloseCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProjectCloseCommand<
        TEditor,
        Window>, IWindowCommand where TEditor : IMainEditor
    {
        public ProjectCloseCommand()
        {
            Title = Localization.LocalizeString("Close Project", 1178);
            Description = Localization.LocalizeString("Close active project", 1179);
        }

        protected override StorageSiteTheme GetStorageSiteTheme()
        {
            return ThemeRegistry.Service.GetStorageSiteTheme();
        }

        /// <summary>
        /// Text for a project whose file changed outside the editor; the question offers to
        /// overwrite the file contents.
        /// </summary>
        protected override string GetSaveExpiredPromptQuestion(IProject project)
        {
            return Localization.LocalizeString("Project file has changed outside of editor. Do you want to overwrite file contents?", 1180);
        }

        protected override string GetSaveExpiredPromptCaption(IProject a)
        {
            return Localization.LocalizeString("Overwrite Project?", 1181);
        }

        /// <summary>
        /// Text for a project whose file was deleted outside the editor; the question offers to
        /// recreate it.
        /// </summary>
        protected override string GetSaveDeletedPromptQuestion(IProject code)
        {
            return Localization.LocalizeString("Project file has been deleted outside of editor. Do you want to recreate the file?", 1182);
        }

        protected override string GetSaveDeletedPromptCaption(IProject a)
        {
            return Localization.LocalizeString("Recreate Project?", 1183);
        }

        /// <summary>
        /// Inserts the project name into the localized template; for example, a project named Demo
        /// gives "Save Changes To Demo?" when the template is untranslated.
        /// </summary>
        protected override string GetSavePromptQuestion(IProject project)
        {
            return string.Format(Localization.LocalizeString("Save Changes To {0}?", 1184), project.Identity.Name);
        }

        protected override string GetSavePromptCaption(IProject a)
        {
            return Localization.LocalizeString("Save Project Changes?", 1185);
        }

        protected override string GetSitePrompt(IProject a)
        {
            return Localization.LocalizeString("Select Site", 1186);
        }

        protected override string GetSavePrompt(IProject project)
        {
            return string.Format(Localization.LocalizeString("Save Project ({0})", 1187), project.Identity.Name);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Closing Project", 1188);
        }
    }
}
