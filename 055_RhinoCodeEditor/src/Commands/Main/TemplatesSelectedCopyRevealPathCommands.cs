/*
 * Adapts the shared library copy-path and reveal-path commands to the main editor's templates
 * panel. Each class fills in hooks that its generic base calls: editor.Templates as the aspect,
 * that aspect's filters and Library, the clipboard helper, and localized titles and error
 * messages. On macOS the reveal command labels itself for Finder, and on other targets for the
 * file explorer. RhinoCode.TargetOS decides this when the command is constructed.
 */
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

using Eto.Forms;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.templatesCopySelectedPath", CommandExposure.Public)]
  public class TemplatesCopySelectedPathCommand<TEditor>
    : LibraryCopySelectedPathCommand<TEditor, IMainTemplates>
    where TEditor : IMainEditor
  {
    public TemplatesCopySelectedPathCommand() : base()
    {
      Title = Localization.LocalizeString("Copy Path", 1310);
      Description = Localization.LocalizeString("Copy path of this item", 1311);
    }

    protected override IMainTemplates GetLibraryAspect(TEditor editor) => editor.Templates;
    protected override ILibraryFiltersAspect GetFilters(IMainTemplates aspect) => aspect.FiltersAspect;
    protected override Rhino.Runtime.Code.ILibrary GetLibrary(IMainTemplates aspect) => aspect.Library;
    /// <summary>
    /// Copying goes through the same shared UI extension helper that the other panels' copy
    /// commands use.
    /// </summary>
    protected override void CopyToClipboard(string text) => UI.Extensions.SetClipboardText(text);

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Copying Path", 1312);
  }

  [CommandIdentity("editor.templatesRevealSelectedPath", CommandExposure.Public)]
  public class TemplatesRevealSelectedPathCommand<TEditor>
    : LibraryRevealSelectedPathCommand<TEditor, Window, IMainTemplates>, IWindowCommand
    where TEditor : IMainEditor
  {
    public TemplatesRevealSelectedPathCommand() : base()
    {
      // A single platform check feeds both strings below, so Title and Description cannot disagree
      // about the platform.
      bool isMacOS = RhinoCode.TargetOS == TargetOS.Mac;

      Title = isMacOS ?
        Localization.LocalizeString("Reveal in Finder", 1313) :
        Localization.LocalizeString("Reveal in File Explorer", 1314);

      Description = isMacOS ?
        Localization.LocalizeString("Reveal selected in finder", 1315) :
        Localization.LocalizeString("Reveal selected in file explorer", 1316);
    }

    protected override IMainTemplates GetLibraryAspect(TEditor editor) => editor.Templates;
    protected override ILibraryFiltersAspect GetFilters(IMainTemplates aspect) => aspect.FiltersAspect;
    protected override Rhino.Runtime.Code.ILibrary GetLibrary(IMainTemplates aspect) => aspect.Library;
    protected override string GetMissingStorageSiteErrorMessage() => Localization.LocalizeString("Storage Site Missing", 1317);
    protected override string GetErrorMessage() => Localization.LocalizeString("Error Revealing Path", 1318);
  }

}
