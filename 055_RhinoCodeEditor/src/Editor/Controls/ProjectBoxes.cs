/*
 * Abstract bases for project-settings controls. Each declares fields for the editor instance and
 * the project it edits, and restyles itself by reapplying the theme. The drop-down and text-box
 * bases add an abstract UpdateProject, through which subclasses write their value back into the
 * project.
 */
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Controls;

using Rhino.Runtime.Code.Projects;

namespace RhinoCodeEditor.Editor.Controls;

internal abstract class ProjectContainer : BaseTableLayout, IStyledControl
{
    #region IStyledControl

    /// <summary>
    /// Container styling follows theme changes by default; subclasses may change the scope through
    /// the protected setter.
    /// </summary>
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;

    public virtual void UpdateStyle(RCE rce)
    {
        UpdateTheme();
    }

    #endregion

    #region Fields

    protected readonly RCE m_rce;
    protected readonly IProject m_project;

    #endregion

    public ProjectContainer(RCE rce, IProject project)
    {
        m_rce = rce;
        m_project = project;
    }
}

internal abstract class ProjectDropDown : ValidatedDropDown, IStyledControl
{
    #region Fields

    protected readonly RCE m_rce;
    protected readonly IProject m_project;

    #endregion

    #region IStyledControl

    StyleScope IStyledControl.StyleScope { get; }

    void IStyledControl.UpdateStyle(RCE rce)
    {
        base.UpdateTheme();
    }

    #endregion

    public abstract void UpdateProject();
}

internal abstract class ProjectTextBox : ValidatedTextBox, IStyledControl
{
    #region Fields

    protected readonly RCE m_rce;
    protected readonly IProject m_project;

    #endregion

    #region IStyledControl

    StyleScope IStyledControl.StyleScope { get; }

    void IStyledControl.UpdateStyle(RCE rce)
    {
        base.UpdateTheme();
    }

    #endregion

    public abstract void UpdateProject();
}
