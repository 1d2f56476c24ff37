/*
 * Edits the tests folder of a project, where an empty path is allowed. Changing the project loads
 * its TestsPath into Value, or clears Value when there is no project. Apply writes GetUriValue
 * back, and IsModified compares against that same value.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Defines a base build tests aspect.
/// </summary>
public abstract class BuildTestsAspect : BuildPathSelectAspect, IBuildTestsAspect
{

    /// <summary>
    /// Initializes a new <see cref="BuildTestsAspect"/> instance.
    /// </summary>
    public BuildTestsAspect(IMessageTipAspect tip) : base(true, tip) { }

    /// <inheritdoc />
    public override bool IsModified => m_project is not null && m_project.Settings.TestsPath != GetUriValue();

    /// <inheritdoc />
    public override void Apply()
    {
        if (m_project is null)
            return;
        // GetUriValue returns the saved path again when the current text is invalid, so an invalid
        // entry does not overwrite the setting.
        m_project.Settings.TestsPath = GetUriValue();
        OnPropertyChanged(nameof(IsModified));
    }

    /// <inheritdoc />
    public override void Reset() => Value = string.Empty;

    /// <inheritdoc />
    protected override Uri GetPath(IProject project) => project.Settings.TestsPath;

    /// <inheritdoc />
    protected override void OnProjectChanged()
    {
        if (m_project is null)
        {
            Reset();
            return;
        }
        // The saved URI is shown as a normalized path string.
        Value = m_project.Settings.TestsPath.ToNormPath();
    }
}
