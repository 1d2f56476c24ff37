/*
 * Publishes the current project through ProjectPublishDialog, or shows a message instead when the
 * project has no storage yet because it was never saved.
 */
using System.Threading.Tasks;

using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Dialogs;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Publishes active project.
/// </summary>
[CommandId("editor.projectPublish", showInOptions: true)]
internal sealed class ProjectPublishCommand : WithProjectCommand
{
  public ProjectPublishCommand()
  {
    Title = Localization.LocalizeString("Publish Project", 435);
    Description = Localization.LocalizeString("Publish active project", 436);
  }

  public override Task ExecuteWith(RCE rce)
  {
    var project = rce.GetModel().Projects.Current!.Project;
    if (project.Storage == null)
    {
      rce.PromptMessage(Localization.LocalizeString("Project must be saved before publishing", 437));
      return Task.CompletedTask;
    }

    // Active-state changes made while the publish dialog runs are grouped into one batch, released
    // when the method returns.
    using var _ = rce.ActiveState.BatchChange();

    ProjectPublishDialog.Publish(rce, project);

    return Task.CompletedTask;
  }
}
