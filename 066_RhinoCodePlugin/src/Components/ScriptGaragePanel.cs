/*
 * Hosts the script garage as a Rhino panel whose content is a ScriptGarageBody. Register must run
 * first: it registers the panel type with Rhino and subscribes to the editor's open and close
 * events. Those events copy the editor's codes into one static ScriptGarageVM or clear them. Every
 * panel instance uses that shared view model as its data context and takes its theme from the
 * theme registry.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using Rhino.UI;

using RhinoCodeEditor.Components;
using RhinoCodePlatform.PriviZa;
using RhinoCodePlugin.Aspects;
using RhinoCodePlugin.Commands;

namespace RhinoCodePlugin.Components;

/// <summary>
/// Opens a simple Rhino panel presenting the script garage.
/// </summary>
[System.Runtime.InteropServices.Guid("1B4D723E-811B-49CE-A21B-5D54CD9D029E")]
public class ScriptGaragePanel : BasePanel, IPanel
{
  #region members

  protected const string PANEL_ICON = "plugin-scriptgarage.svg";

  /// <summary>
  /// Static, so every panel instance and the editor event handlers share one garage.
  /// </summary>
  protected static readonly ScriptGarageVM s_garage = new ScriptGarageVM();

  #endregion

  /// <summary>
  /// The GUID comes from the Guid attribute on this class; the garage command uses it to find the
  /// panel.
  /// </summary>
  public static Guid PanelId { get { return typeof(ScriptGaragePanel).GUID; } }

  public static void Register()
  {
    var id = RhinoCodeCmdPlugIn.Instance;
    var assembly = typeof(ScriptGaragePanel).Assembly;
    Panels.RegisterPanel(id, typeof(ScriptGaragePanel), "Scripts", assembly, PANEL_ICON, PanelType.System);
    // These handlers hold a reference to the static garage, not to any panel, so they stay valid
    // after panels close.
    ScriptEditorCommand.ScriptEditorOpened += (vm) => { s_garage.EditorScripts = vm.Codes; };
    ScriptEditorCommand.ScriptEditorClosed += () => { s_garage.EditorScripts = null; };
  }

  /// <summary>
  /// Initializes a new <see cref="ScriptGaragePanel"/> instance.
  /// </summary>
  public ScriptGaragePanel()
  {
    Padding = 0;

    var body = new ScriptGarageBody();
    body.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

    Registrar.StartScriptEditing(true);

    ThemeBinding.Bind(RhinoCodeEditor.UI.ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.OneWay);

    Content = body;
    // Set on the panel so the body's data-context binding to Selected resolves against the shared
    // garage.
    DataContext = s_garage;
  }


  #region Rhino.UI.IPanel implementation

  /// <summary>
  /// The panel lifecycle callbacks are left empty.
  /// </summary>
  void IPanel.PanelClosing(uint documentSerialNumber, bool onCloseDocument) { }
  void IPanel.PanelHidden(uint documentSerialNumber, ShowPanelReason reason) { }
  void IPanel.PanelShown(uint documentSerialNumber, ShowPanelReason reason) { }

  #endregion
}
