/*
 * Toggles compact dashboard mode through the general options. The inherited toggle logic works on
 * the option aspect from GetOption and the boolean from GetMode. Bind adds listeners on
 * ShowDashboard and CompactDashboard, so enablement also depends on whether the dashboard is
 * shown.
 */
using Rhino;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Mini;

/// <summary>
/// Toggle compact dashboard command.
/// </summary>
[CommandIdentity("editor.toggleCompactDashboard", CommandExposure.Public)]
public class ToggleCompactDashboardCommand<TEditor> : ToggleGeneralOptionCommand<TEditor>
  where TEditor : IMiniEditor
{
  #region Constructor

  public ToggleCompactDashboardCommand()
  : base(true)
  {
    Title = Localization.LocalizeString("Toggle Compact Dashboard", 432);
    Description = Localization.LocalizeString("Toggle using smaller icons on main toolbar", 433);
  }

  #endregion

  #region Methods

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, m_editor.Options.GeneralOptionsAspect, "ShowDashboard");
    Bind(OnModelChanged, m_editor.Options.GeneralOptionsAspect, "CompactDashboard");
  }

  protected override void OnModelChanged()
  {
    base.OnModelChanged();
    // The base result is kept and narrowed further: for example, CanExecute true from the base and
    // ShowDashboard false gives false, so the compact setting cannot be toggled while the
    // dashboard is hidden.
    CanExecute &= m_editor.Options.GeneralOptionsAspect.ShowDashboard;
  }

  #endregion

  #region Protected

  protected override IToggle3WayAspect GetOption() =>
    m_editor.Options.GeneralOptionsAspect.CompactDashboardAspect;

  protected override bool GetMode() => m_editor.Options.GeneralOptionsAspect.CompactDashboard;

  protected override string GetErrorMessage() =>
    Localization.LocalizeString("Error Toggling Compact Dashboard", 884);

  #endregion
}
