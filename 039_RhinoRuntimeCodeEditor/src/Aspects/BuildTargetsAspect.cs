/*
 * Fills a choice list with the package build targets of a project and writes the chosen target
 * back to the project settings. QueryAndSetItems resets the list to a shared placeholder, reads
 * the project's builds on a background task, and preselects a target matching the saved one. Apply
 * stores the current choice, and IsModified compares that choice with the settings.
 */
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Defines a base build package-targets aspect.
/// </summary>
public abstract class BuildTargetsAspect : BuildChoiceListAspect<ProjectPackageBuild>, IBuildTargetsAspect
{

    protected static readonly ProjectPackageBuild s_empty = new NoBuild();

    /// <summary>
    /// Initializes a new <see cref="BuildTargetsAspect"/> instance.
    /// </summary>
    public BuildTargetsAspect(IMessageTipAspect tip) : base(s_empty, tip)
    {
        m_tip = tip;
    }

    /// <inheritdoc />
    public override bool IsModified => m_project is not null && m_project.Settings.PackageBuild != Current;

    /// <inheritdoc />
    public override void Apply()
    {
        if (m_project is null)
            return;
        // A negative index means nothing is selected, so the settings are left alone.
        if (CurrentIndex < 0)
            return;
        m_project.Settings.PackageBuild = Current;
        OnPropertyChanged(nameof(IsModified));
    }

    /// <inheritdoc />
    protected override async Task QueryAndSetItems()
    {
        // Reset shows the placeholder and clears HasChoice before the query starts. The project is
        // captured in a local so a later Project change cannot switch it mid-query.
        Reset();
        var project = m_project;
        if (project is null)
            return;
        try
        {
            Messages.PopAny();
            IsQuerying = true;
            SetTargets(await Task.Run(() => project.PackageBuilds.ToArray()),
                project.Settings);
        }
        catch (Exception e)
        {
            // A failure is logged, and the subclass message is shown through Messages. IsQuerying
            // is still cleared in finally.
            RhinoCode.Logger.Error($"Failed querying package targets from project | {e}");
            Messages.Push(new Message(m_msgId, GetQueryErrorMessage(), MessageKind.Error));
        }
        finally { IsQuerying = false; }
    }

    /// <summary>
    /// Sets the given build targets into this instance.
    /// </summary>
    /// <param name="builds">The host targets.</param>
    /// <param name="settings">The related project settings.</param>
    protected void SetTargets(ProjectPackageBuild[] builds, ProjectSettings settings)
    {
        m_items.Reset(builds);
        if (settings.PackageBuild is ProjectPackageBuild sel)
        {
            // Falls back from the same instance to a build whose host has the same name and major
            // version. For example, a saved build for host version 8.1 selects a listed build for
            // 8.3 of the same host. If neither matches, SetSelected(default) is used.
            if (builds.Contains(sel))
                SetSelectedFromValue(sel);
            else if (builds.FirstOrDefault(t => t.Host.Name == sel.Host.Name &&
                t.Host.Version.Major == sel.Host.Version.Major) is ProjectPackageBuild fnd)
            {
                SetSelectedFromValue(fnd);
            }
            else SetSelected(default);
        }
        else SetSelected(default);
        HasChoice = builds.Length > 0;
    }

    /// <summary>
    /// Defines an empty source.
    /// </summary>
    protected sealed class NoBuild : ProjectPackageBuild
    {
        /// <summary>
        /// Placeholder target with only a title, used as the empty item.
        /// </summary>
        public NoBuild() { Title = "..."; }
    }
}
