using Rhino.Runtime.Code.Storage;
using System;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Aspect that tracks the build path for a project.
  /// </summary>
  public abstract class BuildPathAspect : BuildPathSelectAspect, IBuildPathAspect
  {
    /// <summary>
    /// Gets the modified state of this aspect.
    /// </summary>
    public override bool IsModified => m_project is not null && m_project.Settings.BuildPath != GetUriValue();

    /// <summary>
    /// Initializes a new instance of the <see cref="BuildPathAspect"/> type.
    /// </summary>
    /// <param name="tip">The message pop-up aspect used to pop up input tips.</param>
    public BuildPathAspect(IMessageTipAspect tip) : base(false, tip) { }

    /// <summary>
    /// Commit state to the project.
    /// </summary>
    public override void Apply()
    {
      // nothing to apply
      if (m_project is null) return;

      // set the project build path to the value
      m_project.Settings.BuildPath = GetUriValue();

      // update the modified state
      OnPropertyChanged(nameof(IsModified));
    }

    /// <summary>
    /// Reset state to last commit.
    /// </summary>
    public override void Reset()
    {
      // empty the value
      SetValueNoCheck(string.Empty);

      // notify status changed
      OnStatusChanged();
    }

    // project is not null
    protected override Uri GetPath(Projects.IProject project) => project.Settings.BuildPath!;
    /// <summary>
    /// Runs on every project swap, so the shown value always mirrors the assigned project's build
    /// path rather than stale input from the previous one.
    /// </summary>
    protected override void OnProjectChanged()
    {
      // With no project there is nothing to read from, so the input is emptied and status
      // refreshed through Reset instead of dereferencing settings.
      if (m_project is null) Reset();
      else
      {
        // we know this cannot be null
        Value = m_project.Settings.BuildPath!.ToNormPath();
      }
    }
  }
}
