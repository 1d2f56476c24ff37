/*
 * Fills a drop-down with the project's build targets, which are queried on a worker thread, and
 * keys each entry by its title. While loading it shows a single "..." item and stays disabled. It
 * then selects the project's saved target, or else a target with the same host name and major
 * version, or else the first entry. UpdateProject writes the selected target back only when a
 * title resolves to one. A failed query is logged, stored as a failed Result and reported through
 * OnEdited.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RhinoCodeEditor.Components;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Projects;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Controls;

internal sealed class ProjectBuildTargetSelector : ProjectDropDown
{
  /// <summary>
  /// Stays null until the background query returns.
  /// </summary>
  private ProjectBuildTarget[] _targets;
  public bool Initialized { get; private set; }

  public ProjectBuildTarget SelectedTarget
  {
    // Null while targets are loading or if no title matches. The getter returns null if it is called
    // before _targets is assigned.
    get => _targets?.FirstOrDefault(bt => bt.Title == SelectedKey);
    // Selection goes by title, so if two targets share a title the getter returns the first of
    // them.
    set => SelectedKey = value.Title;
  }

  public ProjectBuildTargetSelector(RCE rce, IProject project) : base(rce, project)
  {
    InitTargets(project);
  }

  public override void UpdateProject()
  {
    if (SelectedTarget is not null)
    {
      m_project.Settings.BuildTarget = SelectedTarget;
    }
  }

  /// <summary>
  /// Load failures are reported through Result in InitTargets, so there is nothing else to check
  /// here.
  /// </summary>
  protected override void Validate()
  { }

  private async Task InitTargets(IProject project)
  {
    Enabled = false;

    Items.Add("...");
    SelectedIndex = 0;

    try
    {
      // The enumeration runs on the thread pool and is copied into an array, so the list and the
      // lookups below all see one fixed snapshot.
      _targets = await Task.Run(() => project.BuildTargets.ToArray());
      Items.Clear();

      foreach (var target in _targets)
      {
        Items.Add(target.Title, target.Title);
      }

      Initialized = true;
      // If the project has no targets, the control stays disabled.
      Enabled = Items.Any();

      if (project.Settings.BuildTarget is { } pbtarget)
      {
        // Contains uses the target type's own equality check.
        if (_targets.Contains(pbtarget))
        {
          SelectedTarget = pbtarget;
        }
        else if (_targets.FirstOrDefault(t => t.Host.Name == pbtarget.Host.Name && t.Host.Version.Major == pbtarget.Host.Version.Major) is { } target)
        {
          // For example, a saved target whose host version is 8.1 matches a listed target with the
          // same host name at version 8.5, because both have major version 8.
          SelectedTarget = target;
        }
        else
        {
          SelectedIndex = 0;
        }
      }
      else
      {
        SelectedIndex = 0;
      }
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Failed querying build targets from project {project} | {e}");
      Result = Result.Fail(Localization.LocalizeString("Failed getting latest Rhino releases", 365), e);
      // Initialized is set on failure too, so it means that loading ended, not that it succeeded.
      Initialized = true;
      OnEdited();
    }
  }
}
