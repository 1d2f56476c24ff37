/*
 * Specializes the shared library-browse command for the main editor. Before handing a library to
 * the base execution, it switches the editor's visible browser to the Explorer tray, so what the
 * base opens lands in that panel. Both constructors set the same localized title and description,
 * and one of them also binds an editor and a project item.
 */
using System.Threading.Tasks;
using System.Threading;
using Eto.Forms;
using Rhino.UI;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.projectBrowseOne")]
  public class ProjectBrowseOneCommand<TEditor> :
    Rhino.Runtime.Code.Editor.Commands.ProjectBrowseOneCommand<TEditor>
  where TEditor : IMainEditor
  {
    public ProjectBrowseOneCommand() {
      Title = Localization.LocalizeString("Explore", 1114);
      Description = Localization.LocalizeString("Open library path in Explorer panel to browse and edit", 1115);
    }
    public ProjectBrowseOneCommand(TEditor editor, IProjectItem item) : base(editor, item) {
      Title = Localization.LocalizeString("Explore", 1114);
      Description = Localization.LocalizeString("Open library path in Explorer panel to browse and edit", 1115);
    }

    /// <summary>
    /// The tray is switched synchronously and the base task is then returned directly. Failures in
    /// the base therefore reach whoever awaits this task, and the tray stays on Explorer even if
    /// the base fails.
    /// </summary>
    protected override Task Execute(ILanguageLibrary library, CancellationToken token)
    {
      m_editor.CurrentBrowser = BrowserTray.Explorer;
      return base.Execute(library, token);
    }

    protected override string GetErrorMessage() =>
      Localization.LocalizeString("Error Exploring Library", 1116);
  }
}
