using System;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Controls;

internal sealed class ProjectCopyrightBox : ProjectTextBox
{
  public static string Default { get; } = Localization.LocalizeString("Copyright ©", 515);

  public ProjectCopyrightBox(RCE rce, IProject project) : base(rce, project)
  {
    Text = m_project.Identity.Copyright;
  }

  public override void Validate() { }

  /// <summary>
  /// With a publisher named P, the text is the prefix, the current year and P, separated by spaces;
  /// a null publisher leaves out the name.
  /// </summary>
  public void SetToDefault(PublisherIdentity publisher)
  {
    if (publisher is null)
    {
      Text = $"{Default} {DateTime.Now.Year}";
    }
    else
    {
      Text = $"{Default} {DateTime.Now.Year} {publisher.Name}";
    }
  }

  public override void UpdateProject()
  {
    m_project.Identity.Copyright = Text;
  }
}
