/*
 * Adapts the shared library copy-path and reveal-path commands to the main editor's tests panel.
 * The classes declare no fields. Each override routes the generic base to editor.Tests, its
 * FiltersAspect and Library, the UI clipboard helper, or a localized message. The reveal wording
 * is Finder on macOS and File Explorer elsewhere, and it is fixed at construction.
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
  [CommandIdentity("editor.testsCopySelectedPath", CommandExposure.Public)]
  public class TestsCopySelectedPathCommand<TEditor>
    : LibraryCopySelectedPathCommand<TEditor, IMainTests>
    where TEditor : IMainEditor
  {
    public TestsCopySelectedPathCommand() : base()
    {
      Title = Localization.LocalizeString("Copy Path", 1336);
      Description = Localization.LocalizeString("Copy path of this item", 1337);
    }

    /// <summary>
    /// editor.Tests is read on each call, so the command follows whatever tests aspect the editor
    /// exposes when it is invoked, not one captured at construction.
    /// </summary>
    protected override IMainTests GetLibraryAspect(TEditor editor) => editor.Tests;
    protected override ILibraryFiltersAspect GetFilters(IMainTests aspect) => aspect.FiltersAspect;
    protected override Rhino.Runtime.Code.ILibrary GetLibrary(IMainTests aspect) => aspect.Library;
    protected override void CopyToClipboard(string text) => UI.Extensions.SetClipboardText(text);

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Copying Path", 1338);
  }

  [CommandIdentity("editor.testsRevealSelectedPath", CommandExposure.Public)]
  public class TestsRevealSelectedPathCommand<TEditor>
    : LibraryRevealSelectedPathCommand<TEditor, Window, IMainTests>, IWindowCommand
    where TEditor : IMainEditor
  {
    public TestsRevealSelectedPathCommand() : base()
    {

      // This is checked once at construction, and both strings below depend on it.
      bool isMacOS = RhinoCode.TargetOS == TargetOS.Mac;

      Title = isMacOS ?
        Localization.LocalizeString("Reveal in Finder", 1339) :
        Localization.LocalizeString("Reveal in File Explorer", 1340);

      Description = isMacOS ?
        Localization.LocalizeString("Reveal selected in finder", 1341) :
        Localization.LocalizeString("Reveal selected in file explorer", 1342);
    }

    protected override IMainTests GetLibraryAspect(TEditor editor) => editor.Tests;
    protected override ILibraryFiltersAspect GetFilters(IMainTests aspect) => aspect.FiltersAspect;
    protected override Rhino.Runtime.Code.ILibrary GetLibrary(IMainTests aspect) => aspect.Library;
    protected override string GetMissingStorageSiteErrorMessage() => Localization.LocalizeString("Storage Site Missing", 1343);
    protected override string GetErrorMessage() => Localization.LocalizeString("Error Revealing Path", 1344);
  }

}
