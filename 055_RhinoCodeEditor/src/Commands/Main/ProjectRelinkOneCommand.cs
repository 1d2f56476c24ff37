/*
 * Adapts the shared relink command to the main editor's window, so a project item can be pointed
 * at a different path. The base calls back here for the storage-site theme and for a prompt chosen
 * by item kind. Scripts and libraries get a prompt naming their language, looked up through the
 * editor's language registry, while shared resources get a fixed file prompt. Filter labels, the
 * site prompt and the error text are plain localized strings.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.projectRelinkOne")]
  public class ProjectRelinkOneCommand<TEditor> :
    Rhino.Runtime.Code.Editor.Commands.ProjectRelinkOneCommand<TEditor, Window>, IWindowCommand
  where TEditor : IMainEditor
  {
    public ProjectRelinkOneCommand() {
      Title = Localization.LocalizeString("Relink", 1130);
      Description = Localization.LocalizeString("Relink item to another path.", 1199);
    }
    public ProjectRelinkOneCommand(TEditor editor, IProjectItem item) : base(editor, item) {
      Title = Localization.LocalizeString("Relink", 1215);
      Description = Localization.LocalizeString("Relink item to another path.", 1216);
    }

    protected override StorageSiteTheme GetStorageSiteTheme() =>
      ThemeRegistry.Service.GetStorageSiteTheme();

    /// <summary>
    /// The language name from the editor's registry fills {0} in the localized template, so a
    /// translated template must keep that placeholder.
    /// </summary>
    protected override string GetRelinkPrompt(ProjectCode code) =>
      string.Format(Localization.LocalizeString("Select {0} Script", 1267),
        m_editor.Languages.GetLanguageName(code.LanguageSpec));

    protected override string GetRelinkPrompt(ILanguageLibrary lib) =>
      string.Format(Localization.LocalizeString("Select {0} Library", 1268),
        m_editor.Languages.GetLanguageName(lib.LanguageSpec));

    protected override string GetRelinkPrompt(ProjectResource a) =>
      Localization.LocalizeString("Select Shared File(s)", 1269);

    /// <summary>
    /// This label is for the any-language filter; the next override labels the any-file filter.
    /// </summary>
    protected override string GetAnyFilterDescription() =>
      Localization.LocalizeString("Any Language (*.*)", 1515);

    protected override string GetAnyFileFilterDescription() =>
      Localization.LocalizeString("Any (*.*)", 1516);

    protected override string GetSitePrompt() =>
      Localization.LocalizeString("Select Site", 1310);

    protected override string GetErrorMessage() =>
      Localization.LocalizeString("Error Relinking Project Code", 1311);
  }
}
