/*
 * Shows or hides the main dashboard by toggling the general options' ShowDashboard setting. Bind
 * adds a listener so the inherited OnModelChanged re-runs when ShowDashboard changes. GetOption
 * supplies the three-way aspect to toggle, and GetMode supplies its current value.
 */
using Rhino;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Mini;

/// <summary>
/// Toggle auxiliary toolbar command.
/// </summary>
[CommandIdentity("editor.toggleDashboard", CommandExposure.Public)]
public class ToggleDashboardCommand<TEditor> : ToggleGeneralOptionCommand<TEditor>
  where TEditor : IMiniEditor
{
  #region Constructor

  public ToggleDashboardCommand()
  : base(true)
  {
    Title = Localization.LocalizeString("Toggle Dashboard", 443);
    Description = Localization.LocalizeString("Toggle main script editor toolbar visibility", 444);
  }

  #endregion

  #region Methods

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor.Options.GeneralOptionsAspect, "ShowDashboard");
  }

  #endregion

  #region Protected

  protected override IToggle3WayAspect GetOption() =>
    m_editor.Options.GeneralOptionsAspect.ShowDashboardAspect;

  /// <summary>
  /// ToggleCompactDashboardCommand listens to this same ShowDashboard value and disables itself
  /// while the dashboard is hidden.
  /// </summary>
  protected override bool GetMode() => m_editor.Options.GeneralOptionsAspect.ShowDashboard;

  protected override string GetErrorMessage() =>
    Localization.LocalizeString("Error Toggling Dashboard", 883);

  #endregion
}
