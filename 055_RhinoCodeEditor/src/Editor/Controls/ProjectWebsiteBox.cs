/*
 * Website URL field for a project. UpdateProject copies its Url into the project identity's Url,
 * and restyling reapplies the theme.
 */
using RhinoCodeEditor.Controls;

using Rhino.Runtime.Code.Projects;

namespace RhinoCodeEditor.Editor.Controls;

internal sealed class ProjectWebsiteBox : ValidatedUrlBox, IStyledControl
{
    #region Fields

    private readonly IProject m_project;

    public void UpdateProject()
    {
        m_project.Identity.Url = Url;
    }

    #endregion
    #region IStyledControl

    StyleScope IStyledControl.StyleScope { get; }

    void IStyledControl.UpdateStyle(RCE rce)
    {
        base.UpdateTheme();
    }

    #endregion
}
