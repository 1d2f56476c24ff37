/*
 * Adapts the shared relink command, which points a project code entry at another script file, to
 * an Eto Window host. The constructor forwards the project code view model and the code item to
 * the base. The overrides supply the storage-site theme from the theme registry, and the localized
 * prompts, the any-file filter label and the error text.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.relinkProjectCode", CommandExposure.Public)]
    public class ProjectRelinkCommand<TEditor> : ProjectRelinkCommand<TEditor, Window>, IWindowCommand
      where TEditor : IMainEditor
    {
        public ProjectRelinkCommand(ProjectCodeVM aspect, ProjectCode code) : base(aspect, code)
        {
            Title = Localization.LocalizeString("Relink", 1312);
            Description = Localization.LocalizeString("Relink to another script file.", 1313);
        }

        protected override StorageSiteTheme GetStorageSiteTheme() => ThemeRegistry.Service.GetStorageSiteTheme();

        /// <summary>
        /// The {0} slot takes the display name the editor's language registry returns for the
        /// item's language spec, so a spec named "Python" yields "Select Python Script".
        /// </summary>
        protected override string GetRelinkPrompt(ProjectCode code) => string.Format(Localization.LocalizeString("Select {0} Script", 1314), m_editor.Languages.GetLanguageName(code.LanguageSpec));

        protected override string GetAnyFilterDescription() => Localization.LocalizeString("Any Language (*.*)", 1517);

        protected override string GetSitePrompt() => Localization.LocalizeString("Select Site", 1315);

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Relinking Project Code", 1316);
    }
}
