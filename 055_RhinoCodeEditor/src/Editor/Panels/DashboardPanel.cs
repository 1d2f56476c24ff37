/*
 * Editor toolbar that holds a run-button slot, a publish button and an extras panel supplied by
 * the style's control board. Options decide its visibility and compact mode, editor state decides
 * which of three run buttons fills the slot, and style refreshes themes and attaches the dashboard
 * controller's panel. All three interfaces are implemented explicitly, so the editor can reach
 * these updates only through the interfaces.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Panels;

internal sealed class DashboardPanel : ControlBoard, IOptionsControl, IStatedControl, IStyledControl
{
    private readonly CommandButton _runButton;
    private readonly CommandButton _runDebugButton;
    private readonly CommandButton _runDebugContinueButton;
    private readonly CommandButton _publishButton;
    
    private readonly ButtonContainer _runContainer;
    private readonly Separator _extrasSeparator;

    private readonly bool _embedded;
    private bool _hasControlsMenu;
    private bool _compact;
    
    /// <summary>
    /// Last run-button state, kept so that editing with no current code shows the same button as
    /// before.
    /// </summary>
    private bool _canDebug;
    private bool _inDebug;

    private readonly Panel _extras;

    #region Dashboard Configuration

    OptionsScope IOptionsControl.OptionsScope { get; }
    void IOptionsControl.UpdateOptions(RCE rce)
    {
        var showDashboard = rce.ActiveOptions.ShowDashboard;
        var compact = rce.ActiveOptions.CompactDashboard;
        
        if (showDashboard)
        {
            // Compact is passed to buttons and separators only when it changes; the height below
            // is set on every call.
            if (_compact != compact)
            {
                _compact = compact;
                _runButton.Compact = compact;
                _runDebugButton.Compact = compact;
                _runDebugContinueButton.Compact = compact;
                _publishButton.Compact = compact;

                // Only CommandButton and Separator items in the trays follow the compact setting.
                foreach (var item in LeftTray.Items)
                {
                    if (item is CommandButton c)
                        c.Compact = compact;
                    else if (item is Separator s)
                        s.Compact = compact;
                }

                foreach (var item in RightTray.Items)
                {
                    if (item is CommandButton c)
                        c.Compact = compact;
                    else if (item is Separator s)
                        s.Compact = compact;
                }
            }
            
            LeftTray.Visible = true;
            RightTray.Visible = true;
            Height = _compact ? Theme.DashboardCompactHeight : Theme.DashboardHeight;

            // The controller is refreshed only after UpdateStyle has attached its panel.
            if (_hasControlsMenu)
                rce.ActiveStyle.ControlBoard.DashboardController.Refresh(RhinoCodeEditor.UI.ThemeRegistry.ActiveTheme, _compact);
        }
        else
        {
            // A hidden dashboard keeps _compact unchanged, so a compact change made while hidden
            // is applied when it is shown again.
            LeftTray.Visible = false;
            RightTray.Visible = false;
            Height = 1;
        }
    }

    #endregion

    #region State Configuration

    StateScope IStatedControl.StateScope { get; }

    void IStatedControl.UpdateState(RCE rce)
    {
        switch (rce.ActiveState.CurrentState)
        {
            case EditorState.EditingCode:
            {
                var model = rce.GetModel();
                // The current code item decides whether debugging is possible; while editing
                // nothing is being debugged, so inDebug is false.
                var code = ((ICodeItem)((ICodesAspectEx)model.Codes).Current)?.Code;
                if (code != null)
                    RefreshRunCommands(code.CanDebug, false);
                else
                    RefreshRunCommands(_canDebug, _inDebug);
                break;
            }
            case EditorState.DebuggingCode:
                RefreshRunCommands(true, true);
                break;
            default:
                RefreshRunCommands(false, false);
                break;
        }

        // Publish is shown only for a main editor model that has a project.
        _publishButton.Visible = rce.GetModel() is Aspects.IMainEditor proj && proj.Projects.HasProject;
    }

    #endregion
    
    #region Dashboard Style Configuration

    StyleScope IStyledControl.StyleScope { get; }
    
    void IStyledControl.UpdateStyle(RCE rce)
    {
        UpdateTheme();
        
        _runButton?.UpdateTheme();
        _runDebugButton?.UpdateTheme();
        _runDebugContinueButton?.UpdateTheme();
        _publishButton?.UpdateTheme();

        var controlBoard = rce.ActiveStyle.ControlBoard?.DashboardController;
        if (controlBoard != null)
        {
            // The controller's panel is attached once; later calls only update the separator.
            if (!_hasControlsMenu)
            {
                _hasControlsMenu = true;
                _extras.Content = controlBoard.Panel;
                _extras.Visible = true;
            }
            _extrasSeparator.Visible = true;
            _extrasSeparator.Compact = _compact;
        }
        else
        {
            // With no controller the extras panel is detached and hidden, so a later controller is
            // attached again.
            _hasControlsMenu = false;
            _extras.Content = null;
            _extras.Visible = false;
            _extrasSeparator.Visible = false;
        }
    }
    
    private void RefreshRunCommands(bool canDebug, bool inDebug)
    {
        _canDebug = canDebug;
        _inDebug = inDebug;

        // Without a run slot the state is still recorded, but no button is swapped in.
        if (_runContainer == null)
            return;
        
        // Priority order: continue while debugging, else debug if the code can be debugged, else
        // plain run. For example, canDebug true and inDebug false gives the debug button.
        if (_inDebug)
            _runContainer.Content = _runDebugContinueButton;
        else if (_canDebug)
            _runContainer.Content = _runDebugButton;
        else
            _runContainer.Content = _runButton;
    }

    #endregion
    
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Detaches the control board's panel before base disposal runs.
            _extras.Content = null;
        }
        
        base.Dispose(disposing);
    }
}
