/*
 * Adds a library to the current project for one language, wiring the shared base command into this
 * editor's Eto window, storage-site theme and localized prompts. The base constructor receives the
 * editor and language id, while this class takes its title and description from the caller and
 * supplies the strings and theme that the base flow asks for through its overrides.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Commands.Main;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Languages;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.projectAddLibrary", CommandExposure.Public)]
    public class ProjectAddLibraryCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProjectAddLibraryCommand<
        TEditor,
        Window>, IWindowCommand, ILanguageItemCommand where TEditor : IMainEditor
    {
        /// <summary>
        /// Exposes the language spec held by the base class, as the ILanguageItemCommand contract
        /// requires.
        /// </summary>
        public LanguageSpec Language => m_language;

        public ProjectAddLibraryCommand(string title, string description, TEditor editor, LanguageIdentity langId) : base (editor, langId)
        {
            Title = title;
            Description = description;
        }

        protected override StorageSiteTheme GetStorageSiteTheme()
        {
            return ThemeRegistry.Service.GetStorageSiteTheme();
        }

        protected override string GetLibraryPrompt()
        {
            return Localization.LocalizeString("Select Library", 1224);
        }

        protected override string GetSitePrompt()
        {
            return Localization.LocalizeString("Select Site", 1225);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Adding Project Library", 1226);
        }
    }
}
