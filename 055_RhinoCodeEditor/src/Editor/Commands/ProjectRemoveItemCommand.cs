/*
 * Removes whatever is selected in the project browser, checking in a fixed order: project code,
 * code inside a library, the library itself, a resource, then a project path. Only the first match
 * is acted on. Code inside a library is removed by delegating to ExplorerRemoveItemCommand, after
 * the user picks a storage site for the library's base URI that can change it. UpdateState enables
 * the command when a writable path or code is selected, or any library, library code or resource.
 */
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.EditorUI;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Remove selected project path or code.
/// </summary>
[CommandId("editor.projectRemoveItem", showInOptions: true)]
internal sealed class ProjectRemoveItemCommand : WithProjectCommand
{
  public override StateScope StateScope { get; protected set; } =
    StateScope.CurrentStateChange |
    StateScope.ActiveProjectChange |
    StateScope.BrowserSelectionChanged;

  public ProjectRemoveItemCommand()
  {
    Title = Localization.LocalizeString("Remove Project Item", 342);
    Description =
      Localization.LocalizeString("Remove selected item from project", 343);
  }

  public override async Task ExecuteWith(RCE rce)
  {
    var project = rce.GetModel().Projects.Current?.Project;

    if (rce.Browser.Project.TryGetSelectedCode<ProjectCode>(out var selectedCode))
    {
      RemoveItem(rce, project, selectedCode);
      return;
    }

    var libraryCode = rce.Browser.Project.SelectedLibraryCode;
    var selectedLibrary = rce.Browser.Project.SelectedLibrary;
    if (libraryCode != null && selectedLibrary != null)
    {
      // The user picks the storage site holding the library base; cancelling returns null and
      // nothing is removed.
      var site = await rce.GetModel().Prompts.SelectStorageSiteOfUri(selectedLibrary.Base);
      if (site == null)
      {
        return;
      }

      // Only a site that resolves the library as a mutable library can remove from it; otherwise
      // the command silently does nothing.
      if (site.QueryFast(selectedLibrary.Base, selectedLibrary.LanguageSpec) is not IStorageSiteMutableLibrary removeFrom)
      {
        return;
      }

      var removeCommand = rce.ActiveCommands.Find<ExplorerRemoveItemCommand>();
      removeCommand.Execute(new ExplorerItemCommandArgs(removeFrom, libraryCode));
      return;
    }

    // This point is reached only when no library code is selected, so a selected library here
    // means the library entry itself is removed from the project.
    var library = rce.Browser.Project.SelectedLibrary;
    if (library != null)
    {
      project.Libraries.Remove(library);
      return;
    }

    var resource = rce.Browser.Project.SelectedResource;
    if (resource != null)
    {
      project.Resources.Remove(resource);
      return;
    }

    if (rce.Browser.Project.TryGetSelectedPath<ProjectPath>(out var selectedPath))
    {
      RemovePath(rce, project, selectedPath);
    }
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);

    if (rce.Browser.Project == null)
    {
      Enabled = false;
      return;
    }

    // && binds tighter than ||, so this is five alternatives: writable path, writable code,
    // library, library code or resource. Read-only paths and codes leave it disabled unless
    // another alternative holds.
    Enabled &=
      rce.Browser.Project is { HasSelectedPath: true } &&
        rce.Browser.Project.TryGetSelectedPath<ProjectPath>(out var selectedPath) &&
        !selectedPath.IsReadOnly ||
       rce.Browser.Project is { HasSelectedCode: true } &&
        rce.Browser.Project.TryGetSelectedCode<ProjectCode>(out var selectedCode) &&
        !selectedCode.IsReadOnly ||
       rce.Browser.Project.HasSelectedLibrary ||
       rce.Browser.Project.HasSelectedLibraryCode ||
       rce.Browser.Project.HasSelectedResource;
  }
}
