/*
 * Edits the project's required name: it is read from and written back to the project identity, and
 * validation fails on a null or empty name.
 */
using Rhino.Runtime.Code.Projects;

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
/// <see cref="ProjectDetails"/> name UI container.
/// </summary>
internal sealed class ProjectNameBox : ProjectTextBox
{
  public ProjectNameBox(RCE rce, IProject project) : base(rce, project)
  {
    Text = m_project.Identity.Name;
    // Input is validated at construction only when the stored name is blank.
    if (string.IsNullOrWhiteSpace(Text)) ValidateInput();
  }

  public override void Validate()
  {
    if (string.IsNullOrEmpty(Text)) throw new Exception(Localization.LocalizeString("Name is required", 460));
  }

  public override void UpdateProject()
  {
    m_project.Identity.Name = Text;
  }
}
