/*
 * Edits the project's license as free text: it is read from the identity at construction, written
 * back by UpdateProject, and never rejected by Validate.
 */
using Rhino.Runtime.Code.Projects;

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
/// <see cref="ProjectDetails"/> license UI container.
/// </summary>
internal sealed class ProjectLicenseBox : ProjectTextBox
{
  public ProjectLicenseBox(RCE rce, IProject project) : base(rce, project)
  {
    Text = m_project.Identity.License;
  }

  public override void Validate()
  {
  }

  public override void UpdateProject()
  {
    m_project.Identity.License = Text;
  }
}
