/*
 * Saves the current project to a storage site the user chooses, using the inherited SaveProjectAs.
 * Nothing happens when there is no current project or the site prompt is cancelled.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Saves the current project to a new location.
/// </summary>
[CommandId("editor.projectSaveAs", showInOptions: true)]
internal sealed class ProjectSaveAsCommand : WithProjectCommand
{
  public ProjectSaveAsCommand()
  {
    Title = Localization.LocalizeString("Save Project As", 440);
    Description = Localization.LocalizeString("Save current project as", 441);
  }

  public override async Task ExecuteWith(RCE rce)
  {
    var prompts = rce.GetModel().Prompts;
    var project = rce.GetModel().Projects.Current?.Project;
    if (project == null)
    {
      return;
    }

    // This always prompts, even when the project already has storage, unlike ProjectSaveCommand,
    // which saves in place when it can.
    var site = await prompts.SelectStorageSiteWhereCanOpen<Form>();
    if (site == null)
    {
      return;
    }

    SaveProjectAs(rce, site, project);
  }
}
