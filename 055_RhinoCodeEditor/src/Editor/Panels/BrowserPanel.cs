/*
 * Shows a left-docked strip of browser tabs next to a content panel that displays the tray whose
 * tab is selected. When a click switches tabs, TrayChanged fires and the panel runs that tray's
 * show command. When a click leaves the selection as it was, Toggled fires and the panel runs the
 * browser toggle command. Editor state flows back through UpdateState: when the active browser
 * changes, the panel selects the matching tab and swaps the content. OnTrayBarChanged is detached
 * during these programmatic selections so that they do not issue commands again.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Registry;
using Rhino.UI.Internal.TabPanels;
using Rhino.UI.Internal.TabPanels.Controls;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Editor.Panels.Browsers;
using RhinoCodeEditor.Editor.Panels.Splitters;
using System.Linq;

namespace RhinoCodeEditor.Editor.Panels;

sealed class BrowserPanel : BasePanelSplitterTabTray<BrowserPanel.BrowsersTabTray>, IOptionsControl, IStatedControl, IPanelSplitterTabTray
{
    /// <summary>
    /// Each tab carries the BrowsersTray value it stands for, so selection can be read and set by
    /// tray value instead of by tab object.
    /// </summary>
    public class BrowsersTabTray : TabTray
    {
        class BrowsersTab(BrowsersTray tray, string title, string iconId) : TabTray.Tab(title, iconId)
        {
            public BrowsersTray Tray { get; } = tray;
        }

        public event BrowsersTrayChanged Toggled;
        public event BrowsersTrayChanged TrayChanged;

        public BrowsersTabTray()
        {
            DockLocation = ControlBarDockLocation.Left;
        }

        /// <summary>
        /// The getter yields null when the selected item is not a BrowsersTab. The setter does
        /// nothing for a tray with no matching tab, so the current selection stays.
        /// </summary>
        public BrowsersTray? SelectedTray
        {
            get => (SelectedItem as BrowsersTab)?.Tray;

            set
            {
                var tabTray = Items
                    .OfType<BrowsersTab>()
                    .FirstOrDefault(t => t.Tray == value);
                if (tabTray is not null)
                    SelectedItem = tabTray;
            }
        }

        public void AddTab(BrowsersTray tray, string title, string iconId)
        {
            AddTab(new BrowsersTab(tray, title, iconId));
        }
        public void AddGroupTab(BrowsersTray tray, string title, string iconId, string group)
        {
            AddTab(new BrowsersTab(tray, title, iconId) { Group = group });
        }
        /// <summary>
        /// The selection is captured before the base class handles the click. If the click left it
        /// unchanged, for example a click on the tab that was already selected, Toggled fires
        /// instead of TrayChanged.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            var selected = SelectedTray;
            base.OnMouseDown(e);
            if (SelectedTray == selected)
            {
                if (SelectedItem is BrowsersTab tab)
                    Toggled?.Invoke(tab.Tray);
            }
        }
        /// <summary>
        /// This fires on every selection change, programmatic ones included, which is why the panel
        /// unsubscribes before it selects tabs itself.
        /// </summary>
        protected override void OnSelectedItemChanged()
        {
            base.OnSelectedItemChanged();
            if (SelectedItem is BrowsersTab tab)
                TrayChanged?.Invoke(tab.Tray);
        }
    }

    /// <summary>
    /// Its Content is swapped to the current tray control, and ActiveTray reads the current tray
    /// back from it.
    /// </summary>
    readonly Panel _activeTray;
    readonly ToggleBrowserCommand _toggleBrowserCommmand;
    readonly ToggleProjectTrayCommand _toggleProjectCommand;
    readonly ToggleExplorerTrayCommand _toggleExplorerCommand;
    readonly ToggleSearchTrayCommand _toggleSearchCommand;
    readonly ToggleTemplatesTrayCommand _toggleTemplatesCommand;
    readonly ToggleExamplesTrayCommand _toggleExamplesCommand;
    readonly ToggleTestsTrayCommand _toggleTestsCommand;
    readonly ToggleHelpTrayCommand _toggleHelpCommand;
    /// <summary>
    /// The group name passed to ToggleTabGroup to show or hide the project tabs as a unit.
    /// </summary>
    const string PROJECT_TAB_GROUP = "project";

    public override BrowsersTabTray TrayBar { get; }
    public ProjectTray Project { get; }
    public ExplorerTray Explorer { get; }
    public SearchTray Search { get; }
    public TemplatesTray Templates { get; }
    public ExamplesTray Examples { get; }
    public TestsTray Tests { get; }
    public HelpTray Help { get; }
    public bool Embedded { get; }

    OptionsScope IOptionsControl.OptionsScope { get; } = OptionsScope.Controls;
    void IOptionsControl.UpdateOptions(RCE rce)
    {
        TrayBar.Compact = rce.ActiveOptions.CompactBrowser;
    }
    StateScope IStatedControl.StateScope { get; } = StateScope.Controls;
    void IStatedControl.UpdateState(RCE rce)
    {
        var state = rce.ActiveState;
        // NoCodes disables both the tab strip and the panel, and every other state enables them
        // again.
        if (state.CurrentState == EditorState.NoCodes)
        {
            TrayBar.Enabled = false;
            Enabled = false;
        }
        else
        {
            TrayBar.Enabled = true;
            Enabled = true;
        }
        // The tray is reselected only when the state reports a change of active browser, so other
        // state updates leave the shown tray alone.
        if (state.CurrentChange.ActiveBrowserChanged)
        {
            SetActiveTray(state);
        }
    }
    public override void UpdateStyle(RCE rce)
    {
        base.UpdateStyle(rce);
        TrayBar.UpdateTheme();
    }

    public BrowsersTray ActiveTray
    {
        get
        {
            // Falls back to Explorer when the content is not a BaseBrowserTray, for example before
            // any tray has been shown.
            if (_activeTray.Content is BaseBrowserTray tray)
                return tray.TrayType;
            return BrowsersTray.Explorer;
        }
        private set
        {
            // Trays that CanActivateTray rejects are ignored silently. Before a Project selection,
            // the project group is shown first, and the handler stays detached while the tab and
            // content change.
            if (CanActivateTray(value))
            {
                TrayBar.TrayChanged -= OnTrayBarChanged;
                if (value == BrowsersTray.Project)
                {
                    TrayBar.ToggleTabGroup(PROJECT_TAB_GROUP, true);
                }
                TrayBar.SelectedTray = value;
                SetActiveTray(value);
                TrayBar.TrayChanged += OnTrayBarChanged;
            }
        }
    }
    /// <summary>
    /// Embedded panels refuse Explorer and Tests, and every other tray is allowed.
    /// </summary>
    public bool CanActivateTray(BrowsersTray tray)
    {
        if (Embedded && (tray is BrowsersTray.Explorer or BrowsersTray.Tests))
            return false;
        return true;
    }

    /// <summary>
    /// First, the project tab group is matched to state.HasProject. For example, with ActiveBrowser
    /// = Project and HasProject = false, the group is hidden and Explorer is selected instead.
    /// </summary>
    private void SetActiveTray(IState state)
    {
        var activeTray = state.ActiveBrowser;
        TrayBar.TrayChanged -= OnTrayBarChanged;
        TrayBar.ToggleTabGroup(PROJECT_TAB_GROUP, state.HasProject);
        TrayBar.TrayChanged += OnTrayBarChanged;
        if (activeTray == BrowsersTray.Project)
        {
            if (state.HasProject)
            {
                ActiveTray = activeTray;
                return;
            }
            ActiveTray = BrowsersTray.Explorer; // hide project tray if no project (avoids blank tab)
            return;
        }
        ActiveTray = activeTray;
    }
    /// <summary>
    /// Values with no case leave the current content as it is.
    /// </summary>
    private void SetActiveTray(BrowsersTray tray)
    {
        switch (tray)
        {
            case BrowsersTray.Project:   _activeTray.Content = Project; break;
            case BrowsersTray.Explorer:  _activeTray.Content = Explorer; break;
            case BrowsersTray.Search:    _activeTray.Content = Search; break;
            case BrowsersTray.Templates: _activeTray.Content = Templates; break;
            case BrowsersTray.Examples:  _activeTray.Content = Examples; break;
            case BrowsersTray.Tests:     _activeTray.Content = Tests; break;
            case BrowsersTray.Help:      _activeTray.Content = Help; break;
            default: break;
        }
    }

    /// <summary>
    /// Each tray maps to its own toggle command, always with show: true, so a tab switch only ever
    /// shows a tray.
    /// </summary>
    private void OnTrayBarChanged(BrowsersTray tray)
    {
        switch (tray)
        {
            case BrowsersTray.Project:   _toggleProjectCommand.Execute(new(show: true)); break;
            case BrowsersTray.Explorer:  _toggleExplorerCommand.Execute(new(show: true)); break;
            case BrowsersTray.Search:    _toggleSearchCommand.Execute(new(show: true)); break;
            case BrowsersTray.Templates: _toggleTemplatesCommand.Execute(new(show: true)); break;
            case BrowsersTray.Examples:  _toggleExamplesCommand.Execute(new(show: true)); break;
            case BrowsersTray.Tests:     _toggleTestsCommand.Execute(new(show: true)); break;
            case BrowsersTray.Help:      _toggleHelpCommand.Execute(new(show: true)); break;
            default: break;
        }
    }
    /// <summary>
    /// The tray argument is not used, so reselecting any tab runs the same browser toggle command.
    /// </summary>
    private void OnTrayBarToggled(BrowsersTray tray)
    {
        _toggleBrowserCommmand.Execute();
    }

    /// <summary>
    /// Both handlers are detached before the tab strip and all seven trays are disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            TrayBar.TrayChanged -= OnTrayBarChanged;
            TrayBar.Toggled -= OnTrayBarToggled;
            TrayBar.Dispose();
            Project.Dispose();
            Explorer.Dispose();
            Search.Dispose();
            Templates.Dispose();
            Examples.Dispose();
            Tests.Dispose();
            Help.Dispose();
        }
        base.Dispose(disposing);
    }
}
