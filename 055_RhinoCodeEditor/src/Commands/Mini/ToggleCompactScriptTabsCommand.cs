/*
 * Toggles the general options' CompactTabs setting, which controls how script tabs are shown. The
 * inherited toggle command works on the three-way option aspect returned by GetOption and reads
 * the current boolean value through GetMode. Bind re-runs the inherited OnModelChanged whenever
 * CompactTabs changes.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Mini;

/// <summary>
/// Toggle compact script tabs command.
/// </summary>
[CommandIdentity("editor.toggleCompactScriptTabs", CommandExposure.Public)]
public class ToggleCompactScriptTabsCommand<TEditor> : ToggleGeneralOptionCommand<TEditor>
  where TEditor : IMiniEditor
{
  #region Constructor

  public ToggleCompactScriptTabsCommand()
  : base(true)
  {
    Title = Localization.LocalizeString("Toggle Compact Script Tabs", 438);
    Description = Localization.LocalizeString("Toggle only showing script tabs when there is more than one script open", 439);
  }

  #endregion

  //-------------------------------------------------------------------------------------------------

  #region Methods

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor.Options.GeneralOptionsAspect, "CompactTabs");
  }

  #endregion

  //-------------------------------------------------------------------------------------------------

  #region Protected

  protected override IToggle3WayAspect GetOption() =>
    m_editor.Options.GeneralOptionsAspect.CompactTabsAspect;

  /// <summary>
  /// Reports the effective boolean setting, while GetOption returns the aspect object that the
  /// toggle actually changes.
  /// </summary>
  protected override bool GetMode() => m_editor.Options.GeneralOptionsAspect.CompactTabs;

  protected override string GetErrorMessage() =>
    Localization.LocalizeString("Error Toggling Compact Tabs", 885);

  #endregion
}
