/*
 * Fills a choice list with the package servers a project exposes and writes the chosen one back to
 * the project settings. QueryAndSetItems resets the list to a shared placeholder, reads the
 * servers on a background task, and preselects the server named in the settings. Apply stores the
 * current choice, and IsModified compares that choice with the settings.
 */
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Defines a base build package-servers aspect.
/// </summary>
public abstract class BuildServersAspect : BuildChoiceListAspect<ProjectPackageServer>, IBuildServersAspect
{

    /// <summary>
    /// Shared placeholder that Reset puts in the list while nothing has been queried.
    /// </summary>
    protected static readonly ProjectPackageServer s_empty = new NoServer();

    /// <summary>
    /// Initializes a new <see cref="BuildServersAspect"/> instance.
    /// </summary>
    public BuildServersAspect(IMessageTipAspect tip) : base(s_empty, tip) { }

    /// <inheritdoc />
    public bool CanAuth => Current?.NeedsAuth ?? false;

    /// <inheritdoc />
    public override bool IsModified => m_project is not null && m_project.Settings.PackageServer != Current;

    /// <inheritdoc />
    public override void Apply()
    {
        if (m_project is null)
            return;
        // A negative index means nothing is selected, so the settings are left alone.
        if (CurrentIndex < 0)
            return;
        m_project.Settings.PackageServer = Current;
        OnPropertyChanged(nameof(IsModified));
    }

    /// <inheritdoc />
    protected override async Task QueryAndSetItems()
    {
        // Reset comes first, so the placeholder is shown and HasChoice is false while querying or
        // after a failure. The project is captured in a local so the query uses one project
        // throughout.
        Reset();
        var project = m_project;
        if (project is null)
            return;
        try
        {
            Messages.PopAny();
            IsQuerying = true;
            SetServers(await Task.Run(() => project.PackageServers.ToArray()),
                project.Settings);
        }
        catch (Exception e)
        {
            RhinoCode.Logger.Error($"Failed querying package servers from project | {e}");
            // A failure is logged, and the subclass message is shown through Messages. IsQuerying
            // is still cleared in finally.
            Messages.Push(new Message(m_msgId, GetQueryErrorMessage(), MessageKind.Error));
        }
        finally { IsQuerying = false; }
    }

    /// <inheritdoc />
    protected override void OnSelectedIndexChanged()
    {
        base.OnSelectedIndexChanged();
        // CanAuth depends on Current, so its notification follows each selection change.
        OnPropertyChanged(nameof(CanAuth));
    }

    /// <summary>
    /// Sets the given package servers into this instance.
    /// </summary>
    /// <param name="servers">The package servers.</param>
    /// <param name="settings">The related project settings.</param>
    protected void SetServers(ProjectPackageServer[] servers, ProjectSettings settings)
    {
        m_items.Reset(servers);
        // Selection prefers the saved server instance, then any listed server with the same Title,
        // then SetSelected(default). HasChoice becomes true only when at least one server was
        // returned.
        if (settings.PackageServer is ProjectPackageServer sel)
        {
            if (servers.Contains(sel))
                SetSelectedFromValue(sel);
            else if (servers.FirstOrDefault(t => t.Title == sel.Title) is ProjectPackageServer fnd)
                SetSelectedFromValue(fnd);
            else SetSelected(default);
        }
        else SetSelected(default);
        HasChoice = servers.Length > 0;
    }

    /// <summary>
    /// Defines an empty source.
    /// </summary>
    protected sealed class NoServer : ProjectPackageServer
    {
        /// <summary>
        /// Placeholder server whose TryAuthInto always returns false and whose Read and Write do
        /// nothing.
        /// </summary>
        public NoServer() : base("<empty>", "...") { }

        /// <inheritdoc />
        public override Task<bool> TryAuthInto() => Task.FromResult(false);

        /// <inheritdoc />
        public override void Read(IReader reader) { }

        /// <inheritdoc />
        public override void Write(IWriter writer) { }
    }
}
