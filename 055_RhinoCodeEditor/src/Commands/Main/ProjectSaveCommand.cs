/*
 * Saves the current project through the shared save command, which calls back here for the Eto
 * window type, the storage-site theme and the localized prompt text. The overrides cover a file
 * changed outside the editor, a file deleted outside it, choosing a site, and a save prompt that
 * names the project. They match the close command's save prompts but use their own localization
 * entries.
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
    [CommandIdentity("editor.projectSave", CommandExposure.Public)]
    public class ProjectSaveCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProjectSaveCommand<
        TEditor,
        Window>, IWindowCommand where TEditor : IMainEditor
    {
        public ProjectSaveCommand()
        {
            Title = Localization.LocalizeString("Save Project", 1155);
            Description = Localization.LocalizeString("Save current project", 1156);
        }

        protected override StorageSiteTheme GetStorageSiteTheme()
        {
            return ThemeRegistry.Service.GetStorageSiteTheme();
        }

        /// <summary>
        /// Offered when the project file changed outside the editor; the question proposes
        /// overwriting it.
        /// </summary>
        protected override string GetSaveExpiredPromptQuestion(IProject project)
        {
            return Localization.LocalizeString("Project file has changed outside of editor. Do you want to overwrite file contents?", 1157);
        }

        protected override string GetSaveExpiredPromptCaption(IProject a)
        {
            return Localization.LocalizeString("Overwrite Project?", 1158);
        }

        /// <summary>
        /// Offered when the project file was deleted outside the editor; the question proposes
        /// recreating it.
        /// </summary>
        protected override string GetSaveDeletedPromptQuestion(IProject code)
        {
            return Localization.LocalizeString("Project file has been deleted outside of editor. Do you want to recreate the file?", 1159);
        }

        protected override string GetSaveDeletedPromptCaption(IProject a)
        {
            return Localization.LocalizeString("Recreate Project?", 1160);
        }

        protected override string GetSitePrompt(IProject a)
        {
            return Localization.LocalizeString("Select Site", 1161);
        }

        protected override string GetSavePrompt(IProject project)
        {
            // Formats the project name into the prompt; for example, Demo gives "Save Project
            // (Demo)" in the untranslated text.
            return string.Format(Localization.LocalizeString("Save Project ({0})", 1162), project.Identity.Name);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Saving Project", 1163);
        }
    }
}
