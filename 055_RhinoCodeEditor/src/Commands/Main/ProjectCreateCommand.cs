/*
 * Creates a new project through the shared create command and hands the follow-up edit step to the
 * editor's own ProjectEditCommand, so the new project's info is edited from the same Eto window.
 * The remaining overrides supply the storage-site theme and the localized site, save and error
 * text.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Commands.Main;
using System.Threading.Tasks;
using System.Threading;
using RhinoCodeEditor.UI;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Editor;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.projectCreate", CommandExposure.Public)]
    public class ProjectCreateCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProjectCreateCommand<
        TEditor,
        Window>, IWindowCommand where TEditor : IMainEditor
    {
        public ProjectCreateCommand()
        {
            Title = Localization.LocalizeString("Create Project", 1168);
            Description = Localization.LocalizeString("Create new project.", 1169);
            // Enabled from construction; nothing in this class ever disables it.
            CanExecute = true;
        }

        protected override Task ExecuteProjectEditCommand(Window parent, CancellationToken token)
        {
            var cmd = m_editor.Commands.ProjectEditCommand;

            // When the edit command accepts a window, it runs with this parent so its dialog is
            // owned by the same window; otherwise it runs with the token alone.
            return cmd is ICommand<Window> win ? win.Execute(parent, token) : cmd.Execute(token);
        }

        protected override StorageSiteTheme GetStorageSiteTheme()
        {
            return ThemeRegistry.Service.GetStorageSiteTheme();
        }

        protected override string GetSitePrompt(IProject a)
        {
            return Localization.LocalizeString("Select Site", 1171);
        }

        protected override string GetSavePrompt(IProject project)
        {
            return Localization.LocalizeString("Save Project", 1211);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Opening Project", 1173);
        }
    }
}
