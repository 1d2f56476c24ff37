/*
 * Text box for the project's description: it loads from the identity when built, is 50 units tall,
 * has no validation and writes back in UpdateProject.
 */
using Eto.Drawing;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;

namespace RhinoCodeEditor.Editor.Controls;

internal sealed class ProjectDescriptionBox : ProjectTextBox
{
  public ProjectDescriptionBox(RCE rce, IProject project) : base(rce, project)
  {
    Text = m_project.Identity.Description;
    Height = 50;
  }

  public override void Validate() { }

  public override void UpdateProject()
  {
    m_project.Identity.Description = Text;
  }
}
