/*
 * Edits the project's build path as text and prefers a form relative to the folder that holds the
 * saved project. The Path property converts between that text and a Uri, UpdateProject stores the
 * Uri as the build path, and OpenPath resolves it against the project folder before opening a file
 * browser.
 */
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Components;

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
/// <see cref="ProjectDetails"/> path settings UI container.
/// </summary>
internal sealed class ProjectPathBox : ProjectTextBox
{
  /// <summary>
  /// The project's storage Uri, captured once at construction; null when the project has no
  /// storage.
  /// </summary>
  private readonly Uri? _projectUri;

  public Uri? Path
  {
    get => Text.ToUri();
    set
    {
      if (value is not null) Text = value.ToPath();
    }
  }

  public ProjectPathBox(RCE rce, IProject project) : base(rce, project)
  {
    _projectUri = m_project.Storage?.Uri;

    // With no stored build path, the text defaults to DefaultBuildPath combined with the project
    // name.
    var buildPath = m_project.Settings.BuildPath;
    if (buildPath is not null)
    {
      // Build path should be relative to project
      if (buildPath.IsAbsoluteUri && _projectUri?.GetParentUri() is { } parent && parent.IsBaseOf(buildPath))
      {
        // An absolute build path inside the project's parent folder is shown relative to that
        // folder.
        Text = parent.GetRelativeUri(buildPath).ToPath();
      }
      else
      {
        // An absolute path outside that folder is shown as a file path, and a relative one keeps
        // its Uri string.
        Text = buildPath.IsAbsoluteUri ? buildPath.ToPath() : buildPath.ToString();
      }
    }
    else Text = System.IO.Path.Combine(ProjectSettings.DefaultBuildPath.ToString(), m_project.Identity.Name);
  }

  public override void Validate()
  {
    // Test conversion to uri
    _ = Text.ToUri();
  }

  public override void UpdateProject()
  {
    if (Path is { } path)
    {
      m_project.Settings.BuildPath = path;
    }
  }

  public void OpenPath()
  {
    if (Path is { } path)
    {
      // An unsaved project has no folder to resolve the path against, so the failure is reported
      // through Result and Edited.
      if (_projectUri?.GetParentUri() is not { } projUri)
      {
        Result = Result.Fail(Localization.LocalizeString("Project is not saved yet", 517));
        OnEdited();
        return;
      }

      // Uri combination resolves a relative path against the project folder, and an absolute path
      // replaces the base.
      Utilities.OpenFileBrowser(new Uri(projUri, path));
    }
  }
}
