/*
 * Adapts the shared library copy-path and reveal-path commands to the main editor's projects
 * panel. Each class only fills in hooks that its generic base calls: editor.Projects as the
 * aspect, its filters, the library, clipboard output, and localized titles and error messages. The
 * explorer, templates and tests variants return the aspect's Library, but these return the panel's
 * Current library instead.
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
  [CommandIdentity("editor.projectCopySelectedPath", CommandExposure.Public)]
  public class ProjectCopySelectedPathCommand<TEditor>
    : LibraryCopySelectedPathCommand<TEditor, IMainProjects>
    where TEditor : IMainEditor
  {
    public ProjectCopySelectedPathCommand() : base()
    {
      Title = Localization.LocalizeString("Copy Path", 1209);
      Description = Localization.LocalizeString("Copy path of this item", 1210);
    }
    protected override IMainProjects GetLibraryAspect(TEditor editor) => editor.Projects;
    protected override ILibraryFiltersAspect GetFilters(IMainProjects aspect) => aspect.FiltersAspect;
    /// <summary>
    /// Current is read on each call and is not stored. If it changes between invocations, the next
    /// invocation takes paths from the new library.
    /// </summary>
    protected override Rhino.Runtime.Code.ILibrary GetLibrary(IMainProjects aspect) => aspect.Current;
    protected override void CopyToClipboard(string text) => UI.Extensions.SetClipboardText(text);

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Copying Path", 1211);
  }

  [CommandIdentity("editor.projectRevealSelectedPath", CommandExposure.Public)]
  public class ProjectRevealSelectedPathCommand<TEditor>
    : LibraryRevealSelectedPathCommand<TEditor, Window, IMainProjects>, IWindowCommand
    where TEditor : IMainEditor
  {
    public ProjectRevealSelectedPathCommand() : base()
    {
      // The platform is decided once per instance, and Title and Description both come from this
      // one check.
      bool isMacOS = RhinoCode.TargetOS == TargetOS.Mac;

      Title = isMacOS ? 
        Localization.LocalizeString("Reveal in Finder", 1212) :
        Localization.LocalizeString("Reveal in File Explorer", 1213);

      Description = isMacOS ?
        Localization.LocalizeString("Reveal selected in finder", 1214) :
        Localization.LocalizeString("Reveal selected in explorer", 1215);
    }

    protected override IMainProjects GetLibraryAspect(TEditor editor) => editor.Projects;
    protected override ILibraryFiltersAspect GetFilters(IMainProjects aspect) => aspect.FiltersAspect;
    /// <summary>
    /// This must stay in line with the copy command's GetLibrary, so that both commands resolve
    /// paths against the same Current library.
    /// </summary>
    protected override Rhino.Runtime.Code.ILibrary GetLibrary(IMainProjects aspect) => aspect.Current;
    protected override string GetMissingStorageSiteErrorMessage() => Localization.LocalizeString("Storage Site Missing", 1216);
    protected override string GetErrorMessage() => Localization.LocalizeString("Error Revealing Path", 1217);
  }

}
