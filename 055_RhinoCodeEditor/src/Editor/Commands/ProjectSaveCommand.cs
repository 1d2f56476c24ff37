using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Saves current project.
/// </summary>
[CommandId("editor.projectSave", showInOptions: true)]
internal sealed class ProjectSaveCommand : WithProjectCommand
{
  public override StateScope StateScope { get; protected set; } =
    StateScope.CurrentStateChange |
    StateScope.ActiveProjectChange;

  public ProjectSaveCommand()
  {
    Title = Localization.LocalizeString("Save Project", 96);
    Description = Localization.LocalizeString("Save current project", 442);
  }

  public override async Task ExecuteWith(RCE rce)
  {
    var prompts = rce.GetModel().Prompts;
    var project = rce.GetModel().Projects.Current?.Project;
    if (project == null)
    {
      return;
    }

    // Asks for a site only when the project has no writable storage to save to; cancelling the
    // prompt leaves the project unsaved.
    var site = project.Storage is { IsReadOnly: false } ? null : await prompts.SelectStorageSiteWhereCanOpen<Form>();
    if (site == null && project.Storage is not { IsReadOnly: false })
    {
      return;
    }

    SaveProject(rce, site!, project);
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);

    // Without a main editor model the base enabled state is left as it is.
    if (rce.GetModel() is not IMainEditor mainVm)
    {
      return;
    }

    // Only allow save for projects that are not already stored as they are.
    var current = mainVm.Projects.Current;
    if (current != null)
    {
      // Relies on the order of ItemStoredStatus values, where every status below Stored means
      // unsaved changes.
      Enabled &= current.StoredStatus < ItemStoredStatus.Stored;
    }
  }
}
