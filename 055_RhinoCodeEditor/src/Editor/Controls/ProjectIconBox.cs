/*
 * SVG selector for the project's icon. Every selection change raises Edited with this control
 * after the base handler has run. UpdateProject copies the selector's Svgs into the project
 * identity image.
 */
using RhinoCodeEditor.Controls;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Projects;

namespace RhinoCodeEditor.Editor.Controls;

internal sealed class ProjectIconBox : SVGSelector, IValidatedContext, IStyledControl
{
  private readonly IProject m_project;

  public Result Result { get; private set; }
  public event ValidatedContextHandler Edited;

  StyleScope IStyledControl.StyleScope { get; }

  /// <summary>
  /// Style changes are ignored here.
  /// </summary>
  void IStyledControl.UpdateStyle(RCE rce)
  {
  }

  public void UpdateProject()
  {
    m_project.Identity.Image = Svgs;
  }

  protected override void OnSelectionChanged(Appearance appearance)
  {
    base.OnSelectionChanged(appearance);
    Edited?.Invoke(this);
  }
}
