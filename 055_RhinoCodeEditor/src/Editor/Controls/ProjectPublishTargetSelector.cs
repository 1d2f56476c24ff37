/*
 * Drop-down of the project's publish targets, filled in the background so the constructor does not
 * wait. It shows a disabled placeholder until the list arrives, then keys each item by target
 * title and selects the project's current target or the first item. Initialized is set on both
 * success and failure; a failure is logged, stored in Result and announced through Edited.
 */
using Rhino.Runtime.Code.Projects;

namespace RhinoCodeEditor.Editor.Controls;

internal sealed class ProjectPublishTargetSelector : ProjectDropDown
{
  private ProjectPublishTarget[]? _targets;

  public bool Initialized { get; private set; }

  public ProjectPublishTarget? SelectedTarget
  {
    // Targets are matched by title, so among targets with the same title the first one wins; the
    // result is null until loading has filled _targets.
    get => _targets?.FirstOrDefault(pt => pt.Title == SelectedKey);
    set => SelectedKey = value.Title;
  }

  public ProjectPublishTargetSelector(RCE rce, IProject project) : base(rce, project)
  {
    // The task is not awaited; until it completes, only the "..." placeholder is present.
    _ = InitTargets(project);
  }

  public override void UpdateProject()
  {
    if (SelectedTarget is not null) m_project.Settings.PublishTarget = SelectedTarget;
  }

  protected override void Validate()
  {
    // Target is not required
  }

  private async Task InitTargets(IProject project)
  {
    Enabled = false;
    Items.Add("...");
    SelectedIndex = 0;

    try
    {
      var targets = await Task.Run(() => project.PublishTargets.ToArray());
      _targets = targets;
      Items.Clear();
      foreach (var target in _targets)
      {
        Items.Add(target.Title, target.Title);
      }

      Initialized = true;
      // The drop-down is enabled only when at least one target was found.
      Enabled = Items.Any();
      if (project.Settings.PublishTarget is not null) SelectedTarget = project.Settings.PublishTarget;
      else SelectedIndex = 0;
    }
    catch(Exception e)
    {
      RhinoCode.Logger.Error($"Failed querying publish targets from project {project} | {e}");
      Result = Result.Fail(Localization.LocalizeString("Failed getting publish targets", 366), e);
      Initialized = true;
      OnEdited();
    }
  }
}
