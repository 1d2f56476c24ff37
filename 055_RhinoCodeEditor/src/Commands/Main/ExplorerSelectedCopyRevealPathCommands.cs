/*
 * Adapts the shared library copy-path and reveal-path commands to the main editor's explorer
 * panel. Each class only fills in hooks that its generic base calls: editor.Explorer as the
 * aspect, that aspect's FiltersAspect and Library, the clipboard helper, and localized titles and
 * error messages. The reveal command uses Finder wording on macOS and File Explorer wording
 * elsewhere. It decides this once, at construction, from RhinoCode.TargetOS.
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
  [CommandIdentity("editor.explorerCopySelectedPath", CommandExposure.Public)]
  public class ExplorerCopySelectedPathCommand<TEditor>
    : LibraryCopySelectedPathCommand<TEditor, IMainExplorer>
    where TEditor : IMainEditor
  {
    public ExplorerCopySelectedPathCommand() : base()
    {
      Title = Localization.LocalizeString("Copy Path", 1261);
      Description = Localization.LocalizeString("Copy path of this item", 1262);
    }

    /// <summary>
    /// The aspect is read from the editor on each call, so the command works on whatever explorer
    /// the editor exposes when it is invoked.
    /// </summary>
    protected override IMainExplorer GetLibraryAspect(TEditor editor) => editor.Explorer;
    protected override ILibraryFiltersAspect GetFilters(IMainExplorer aspect) => aspect.FiltersAspect;
    protected override Rhino.Runtime.Code.ILibrary GetLibrary(IMainExplorer aspect) => aspect.Library;
    /// <summary>
    /// Clipboard access goes through the shared UI extension helper instead of the base class.
    /// </summary>
    protected override void CopyToClipboard(string text) => UI.Extensions.SetClipboardText(text);

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Copying Path", 1263);
  }

  [CommandIdentity("editor.explorerRevealSelectedPath", CommandExposure.Public)]
  public class ExplorerRevealSelectedPathCommand<TEditor>
    : LibraryRevealSelectedPathCommand<TEditor, Window, IMainExplorer>, IWindowCommand
    where TEditor : IMainEditor
  {
    public ExplorerRevealSelectedPathCommand() : base()
    {
      // The platform is checked once here, and both strings below are chosen from this single
      // result, so Title and Description always agree.
      bool isMacOS = RhinoCode.TargetOS == TargetOS.Mac;

      Title = isMacOS ? 
        Localization.LocalizeString("Reveal in Finder", 1264) :
        Localization.LocalizeString("Reveal in File Explorer", 1265);

      Description = isMacOS ?
        Localization.LocalizeString("Reveal selected in finder", 1266) :
        Localization.LocalizeString("Reveal selected in explorer", 1267);
    }

    protected override IMainExplorer GetLibraryAspect(TEditor editor) => editor.Explorer;
    protected override ILibraryFiltersAspect GetFilters(IMainExplorer aspect) => aspect.FiltersAspect;
    protected override Rhino.Runtime.Code.ILibrary GetLibrary(IMainExplorer aspect) => aspect.Library;
    protected override string GetMissingStorageSiteErrorMessage() => Localization.LocalizeString("Storage Site Missing", 1268);
    protected override string GetErrorMessage() => Localization.LocalizeString("Error Revealing Path", 1269);
  }

}
