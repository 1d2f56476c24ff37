/*
 * Opens project files through the shared open command, adding a keyboard shortcut and the
 * localized prompt, filter and error text that the open dialog uses. The command is enabled from
 * construction and takes its storage-site theme from the theme registry.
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
    [CommandIdentity("editor.projectOpen", CommandExposure.Public)]
    public class ProjectOpenCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProjectOpenCommand<
        TEditor,
        Window>, IWindowCommand where TEditor : IMainEditor
    {
        public Keys Shortcut { get; }

        public ProjectOpenCommand()
        {
            // The shortcut combines UI.Extensions.Modifier with Shift and O. It is stored both as
            // the public Shortcut and, wrapped in ShortKeys, as the command's Keys.
            Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.Shift | Eto.Forms.Keys.O;
            Title = Localization.LocalizeString("Open Project", 1174);
            Description = Localization.LocalizeString("Open project files.", 1175);
            Keys = new ShortKeys(Shortcut);
            CanExecute = true;
        }

        protected override StorageSiteTheme GetStorageSiteTheme()
        {
            return ThemeRegistry.Service.GetStorageSiteTheme();
        }

        protected override string GetOpenPrompt()
        {
            return Localization.LocalizeString("Open Project", 1176);
        }

        protected override string GetAnyFilterDescription()
        {
            // Label for the catch-all filter in the open dialog.
            return Localization.LocalizeString("Any Project (*.*)", 1513);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Opening Project", 1177);
        }
    }
}
