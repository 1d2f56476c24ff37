/*
 * Hosts the editor's console area: a tab bar of trays above a single host panel that shows
 * whichever tray control is active. Editor state drives most behaviour through UpdateState, which
 * shows or hides tab groups, refreshes diagnostics and debugger trays, shows help cards for
 * previews and picks the active tray; options updates reset diagnostics and compact the bar.
 * Clicks on the tab bar flow the other way, raising TrayChanged or Toggled, which this panel turns
 * into toggle commands. The ActiveTray setter detaches the TrayChanged handler while it selects a
 * tab, so state-driven switches do not echo back as commands.
 */
using System.Linq;
using Eto.Forms;
using RhinoCodeEditor.Controls;
using Rhino.UI.Internal.TabPanels;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodeEditor.Editor.Panels
{
    using UI;
    using Commands;
    using Controls;
    using Splitters;
    using Extensions;
    using Panels.Consoles;
    using Rhino.Runtime.Code.Editing;
    using Rhino.Runtime.Code.Editor;
    using Rhino.Runtime.Code.Editor.Models;

    /// <summary>
    /// Represents the Console panel that contains the 
    /// terminal, diagnostics, and debugger tray.
    /// </summary>
    sealed class ConsolePanel : BasePanelSplitterTabTray<ConsolePanel.ConsolesTabTray>, IOptionsControl, IStatedControl, IPanelSplitterTabTray
    {
        /// <summary>
        /// Single host whose Content is swapped to one tray control at a time; ActiveTray reads the
        /// current tray type back from it.
        /// </summary>
        readonly Panel _activeTray;

        /// <summary>
        /// Commands are looked up once from rce so the tab-bar handlers can run them later. The
        /// console toggle handles clicks on the already selected tab, and each tray toggle handles
        /// switching to its own tray.
        /// </summary>
        private readonly ToggleConsoleCommand _toggleConsoleCommmand;
        private readonly ToggleTerminalTrayCommand _toggleTerminalTrayCommand;
        private readonly ToggleDiagnosticsTrayCommand _toggleDiagsTrayCommand;
        private readonly ToggleDebuggerBreakpointsTrayCommand _toggleDebugBreakpointsTrayCommand;
        private readonly ToggleDebuggerVariablesTrayCommand _toggleDebugVarsTrayCommand;
        private readonly ToggleDebuggerVariableWatchTrayCommand _toggleDebugVarWatchTrayCommand;
        private readonly ToggleDebuggerCallStackTrayCommand _toggleDebugCallStackTrayCommand;
        private readonly ToggleHelpCardTrayCommand _toggleHelpCardTrayCommand;

        /// <summary>
        /// Group names tie the four debugger tabs together, and mark the help tab, so each set can
        /// be shown or hidden with one ToggleTabGroup call.
        /// </summary>
        private const string DEBUG_TAB_GROUP = "debug";
        private const string HELP_TAB_GROUP = "help";

        #region Constructors

        public ConsolePanel(RCE rce)
        {
            // TrayBar is created first because the layout rows and the event wiring below need it;
            // the trays are built after the layout and enter it only when one is made active.
            TrayBar = new ConsolesTabTray();
            _activeTray = new Panel();

            _toggleConsoleCommmand = rce.Commands.Get<ToggleConsoleCommand>();
            _toggleTerminalTrayCommand = rce.Commands.Get<ToggleTerminalTrayCommand>();
            _toggleDiagsTrayCommand = rce.Commands.Get<ToggleDiagnosticsTrayCommand>();
            _toggleDebugBreakpointsTrayCommand = rce.Commands.Get<ToggleDebuggerBreakpointsTrayCommand>();
            _toggleDebugVarsTrayCommand = rce.Commands.Get<ToggleDebuggerVariablesTrayCommand>();
            _toggleDebugVarWatchTrayCommand = rce.Commands.Get<ToggleDebuggerVariableWatchTrayCommand>();
            _toggleDebugCallStackTrayCommand = rce.Commands.Get<ToggleDebuggerCallStackTrayCommand>();
            _toggleHelpCardTrayCommand = rce.Commands.Get<ToggleHelpCardTrayCommand>();

            // Toggled fires for a click on the already selected tab and TrayChanged for any
            // selection change; both handlers are removed again in Dispose.
            TrayBar.Toggled += OnTrayBarToggled;
            TrayBar.TrayChanged += OnTrayBarChanged;

            var layout = new TableLayout
            {
                Rows =
                {
                    TrayBar,
                    _activeTray
                },
                Spacing = Theme.CommandSpacing
            };

            Content = layout;

            Terminal = new TerminalTray(rce);
            Diagnostics = new DiagnosticsTray(rce);
            Breakpoints = new BreakpointsTray();
            Variables = new VariablesTray();
            VariableWatch = new VariableWatchTray();
            CallStack = new CallStackTray();
            HelpCard = new HelpCardTray();

            // Terminal and Diagnostics are added first as ungrouped tabs, which puts them at the
            // positions 0 and 1 that UpdateState passes to HighlightTab and HighlightTabError.
            TrayBar.AddTab(ConsoleTray.Terminal,
                           Localization.Get("ConsolePanel_TerminalTray", "Terminal"),
                           EtoIcons.TERMINAL_TTY_TRAY);

            TrayBar.AddTab(ConsoleTray.Diagnostics,
                           Localization.Get("ConsolePanel_DiagnosticsTray", "Diagnostics"),
                           EtoIcons.DIAGNOSTICS);

            // Debugger tabs share DEBUG_TAB_GROUP and are hidden or shown together by UpdateState,
            // depending on whether the active code can be debugged.
            TrayBar.AddGroupTab(ConsoleTray.Breakpoints,
                                Localization.Get("ConsolePanel_BreakpointsTray", "Breakpoints"),
                                EtoIcons.DEBUGGER_BREAKPOINTS,
                                DEBUG_TAB_GROUP);

            TrayBar.AddGroupTab(ConsoleTray.Variables,
                                Localization.Get("ConsolePanel_VariablesTray", "Variables"),
                                EtoIcons.DEBUGGER_VARIABLES,
                                DEBUG_TAB_GROUP);

            TrayBar.AddGroupTab(ConsoleTray.Watch,
                                Localization.Get("ConsolePanel_WatchTray", "Watch"),
                                EtoIcons.DEBUGGER_VARIABLES_WATCH,
                                DEBUG_TAB_GROUP);

            TrayBar.AddGroupTab(ConsoleTray.CallStack,
                                Localization.Get("ConsolePanel_CallStackTray", "Call Stack"),
                                EtoIcons.DEBUGGER_CALL_STACK,
                                DEBUG_TAB_GROUP);

            // The help tab has its own group so UpdateState can show it only while a help card
            // preview is displayed.
            TrayBar.AddGroupTab(ConsoleTray.HelpCard,
                                Localization.Get("ConsolePanel_HelpCardTray", "Help"), EtoIcons.HELP_TAB_TRAY,
                                HELP_TAB_GROUP);
        }

        #endregion

        /// <summary>
        /// Gets the tray bar.
        /// </summary>
        public override ConsolesTabTray TrayBar { get; }

        #region Options

        OptionsScope IOptionsControl.OptionsScope => OptionsScope.All;

        /// <summary>
        /// Re-applies the current diagnose options to the diagnostics tray and refreshes the count
        /// in its tab title; the compact setting is re-applied only when layout options changed.
        /// </summary>
        void IOptionsControl.UpdateOptions(RCE rce)
        {
            Diagnostics.Reset(rce.ActiveOptions.GetEditorOptions().DiagnoseOptions);
            UpdateDiagnosticsCount();

            if (rce.ActiveOptions.CurrentChange.LayoutOptionsChanged)
                TrayBar.Compact = rce.ActiveOptions.CompactConsole;
        }

        #endregion

        #region State

        StateScope IStatedControl.StateScope => StateScope.All;

        /// <summary>
        /// Runs on every state change. The switch sets up the trays for the current editor state;
        /// the steps after it apply in any state and react to single change flags, so a flag such
        /// as ActiveConsoleChanged can override the tray chosen in the switch.
        /// </summary>
        void IStatedControl.UpdateState(RCE rce)
        {
            var state = rce.ActiveState;
            var cs = state.CurrentChange;
            var activeStateCode = state.ActiveCode;
            Rhino.Runtime.Code.Code activeCode;

            switch (state.CurrentState)
            {
                // With no code being edited, the bar is disabled, both highlights and the debug
                // tabs are turned off, the terminal becomes active and every tray except the help
                // card is cleared.
                case EditorState.Initializing:
                case EditorState.Idling:
                    TrayBar.Enabled = false;
                    TrayBar.HighlightTab(0, false);
                    TrayBar.HighlightTab(1, false);
                    TrayBar.ToggleTabGroup(DEBUG_TAB_GROUP, false);
                    ActiveTray = ConsoleTray.Terminal;

                    Terminal.ClearView();
                    Diagnostics.ClearView();
                    ResetDebugTrays();
                    break;

                case EditorState.EditingCode:
                    {
                        var code = activeStateCode.Code;

                        TrayBar.Enabled = true;
                        // Highlights the Terminal tab at position 0 only while it holds text; the
                        // debug group follows whether the active code can be debugged.
                        TrayBar.HighlightTab(0, Terminal.TextArea.HasText);
                        TrayBar.ToggleTabGroup(DEBUG_TAB_GROUP, code.CanDebug);

                        // Diagnostics are rebuilt only when the active code switched or its
                        // diagnostics changed, not on every update.
                        if (cs.ActiveCodeChanged || cs.Code.DiagnosticsChanged)
                        {
                            Diagnostics.Set(code.Diagnostics, rce.ActiveOptions.GetEditorOptions().DiagnoseOptions);

                            // Any diagnostic of Error severity marks the Diagnostics tab at
                            // position 1 as an error; otherwise the tab is only highlighted when
                            // at least one diagnostic exists, for example a list of warnings only.
                            bool hasErrors = code.Diagnostics.Any(d => d.Severity ==
                                Rhino.Runtime.Code.Diagnostics.DiagnosticSeverity.Error);

                            if (hasErrors)
                                TrayBar.HighlightTabError(1, true);
                            else
                                TrayBar.HighlightTab(1, Diagnostics.Count > 0);

                            // When switching to another code that has debug controls, all debug
                            // trays are rebound to it before UpdateDebugTrays applies incremental
                            // changes.
                            if (cs.ActiveCodeChanged && code.HasDebugControls)
                                SwapDebugTrays(state, activeStateCode);
                        }

                        // Runs on each update for code with debug controls, even when nothing
                        // above changed, so breakpoint, watch and debugger changes reach the
                        // trays.
                        if (code.HasDebugControls)
                            UpdateDebugTrays(state, state.CurrentChange, activeStateCode);

                        // The help tab is shown and made active only when the help browser has a
                        // selected library and a selected card that the HelpCard tray can show;
                        // showing it also sets ShowConsole on the active options.
                        if (cs.PreviewChanged)
                        {
                            bool helpShown = false;

                            var previewLibrary = rce.Browser.Help.GetSelectedLibrary();
                            if (previewLibrary is not null)
                            {
                                var previewCard = rce.Browser.Help.GetSelectedCard();
                                if (previewCard is not null && HelpCard.CanShowCard(previewCard))
                                {
                                    TrayBar.ToggleTabGroup(HELP_TAB_GROUP, true);
                                    ActiveTray = ConsoleTray.HelpCard;

                                    HelpCard.ShowCard(previewLibrary, previewCard);
                                    rce.ActiveOptions.ShowConsole = true;
                                    helpShown = true;
                                }
                            }

                            // Without a showable card the help tab is hidden and cleared, and if
                            // it was the active tray the terminal takes its place.
                            if (!helpShown)
                            {
                                TrayBar.ToggleTabGroup(HELP_TAB_GROUP, false);
                                HelpCard.ClearView();

                                if (ConsoleTray.HelpCard == ActiveTray)
                                    ActiveTray = ConsoleTray.Terminal;
                            }
                        }

                        // A tray whose enum value is 3 or more, other than HelpCard, stays active
                        // only for debuggable code whose debug results report at least one run,
                        // and the break then leaves the switch with the current tray kept. A null
                        // DebugControls makes the comparison false, so that case falls back to the
                        // terminal.
                        if ((int)ActiveTray >= 3 && ActiveTray != ConsoleTray.HelpCard)
                        {
                            if (code.CanDebug)
                            {
                                if (code.DebugControls?.Results.GetRunCount() > 0)
                                    break;
                            }

                            ActiveTray = ConsoleTray.Terminal;
                        }
                    }
                    break;

                case EditorState.DebuggingCode:
                    {
                        TrayBar.Enabled = true;

                        // Perform initial debugger tray switch
                        if (Rhino.Runtime.Code.Execution.DebuggerStateChange.Attached == cs.Code.DebuggerChange)
                        {
                            // Only the Attached transition switches to Variables, so a later pause
                            // does not override the tray the user picked.
                            ActiveTray = ConsoleTray.Variables;
                        }

                        // While debugging, the debug group is shown without checking CanDebug.
                        TrayBar.ToggleTabGroup(DEBUG_TAB_GROUP, true);
                        UpdateDebugTrays(state, cs, activeStateCode);
                    }
                    break;

                default:
                    // Other states only enable the bar and leave the trays as they are.
                    TrayBar.Enabled = true;
                    break;
            }

            // Runs in every state so the Diagnostics title tracks the count after any Set or Reset
            // above.
            UpdateDiagnosticsCount();

            // A console change reported by state is applied after the switch and therefore takes
            // precedence over the tray picked there.
            if (cs.ActiveConsoleChanged)
                SetActiveTray(state);

            // A new execution frame rebinds Variables and Watch to that frame; with no active code
            // or no frame both are cleared.
            if (cs.ActiveExecFrameChanged)
            {
                activeCode = activeStateCode?.Code;

                if (activeCode is not null && state.ActiveExecFrame is { } frame)
                {
                    Variables.View(activeCode, frame);
                    VariableWatch.View(activeCode, frame);
                }
                else
                {
                    Variables.ClearView();
                    VariableWatch.ClearView();
                }
            }

            if (cs.DebuggerViewChanged)
            {
                // Get the execution state
                activeCode = activeStateCode?.Code;

                // A debugger view change re-renders both variable trays with the current
                // private-scope setting and updates lock visibility in the call stack; without
                // active code nothing is refreshed.
                if (activeCode is not null)
                {
                    // Update the variables
                    Variables.View(activeCode, state.ShowPrivateScopeVariables);
                    VariableWatch.View(activeCode, state.ShowPrivateScopeVariables);

                    // Update preferences
                    CallStack.RefreshLocksVisibility(state.ShowContextLocks);
                }
            }

            // Locked contexts are redrawn only when they changed and a code is active.
            if (cs.Code.DebuggerLockedContextsChange && activeStateCode is not null)
                CallStack.DebugView.RefreshLocks(activeStateCode.LockedContexts, state.ShowContextLocks);

            // Display error if present
            if (state.ActiveNotification is RunErrorNotification notif &&
                MessageKind.Error == notif.NotificationKind &&
                notif.Exception is Rhino.Runtime.Code.Execution.ExecuteException e)
            {
                // Only an error-kind run notification carrying an ExecuteException is written to
                // the terminal; other notifications are ignored here.
                Terminal.ShowError(e);
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are removed before the tray bar is disposed, so no tab event calls back
                // into this panel during teardown.
                TrayBar.TrayChanged -= OnTrayBarChanged;
                TrayBar.Toggled -= OnTrayBarToggled;
                TrayBar.Dispose();

                Terminal.Dispose();
                Diagnostics.Dispose();
                Breakpoints.Dispose();
                Variables.Dispose();
                VariableWatch.Dispose();
                CallStack.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Pushes the style to each tray, then re-themes the tray bar, whose UpdateTheme also
        /// resets its height.
        /// </summary>
        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);

            Terminal.UpdateStyle(rce);
            Diagnostics.UpdateStyle(rce);
            Breakpoints.UpdateStyle(rce);
            Variables.UpdateStyle(rce);
            VariableWatch.UpdateStyle(rce);
            CallStack.UpdateStyle(rce);
            HelpCard.UpdateStyle(rce);

            TrayBar.UpdateTheme();
        }

        #region Methods

        /// <summary>
        /// Gets or sets the active console tray.
        /// </summary>
        public ConsoleTray ActiveTray
        {
            // Reads the type of the hosted tray, so it relies on an earlier assignment having
            // placed a BaseConsoleTray in the host.
            get => ((BaseConsoleTray)_activeTray.Content).TrayType;
            private set
            {
                // OnTrayBarChanged is detached while the tab is selected, so a switch made by code
                // does not run the matching toggle command; it is reattached once the content is
                // swapped.
                TrayBar.TrayChanged -= OnTrayBarChanged;

                TrayBar.SelectedTray = value;
                SetActiveTray(value);

                TrayBar.TrayChanged += OnTrayBarChanged;
            }
        }

        /// <summary>
        /// Gets the terminal tray.
        /// </summary>
        public TerminalTray Terminal { get; private set; }

        /// <summary>
        /// Gets the diagnostics tray.
        /// </summary>
        public DiagnosticsTray Diagnostics { get; private set; }

        /// <summary>
        /// Gets the breakpoints tray.
        /// </summary>
        public BreakpointsTray Breakpoints { get; private set; }

        /// <summary>
        /// Gets the variables tray.
        /// </summary>
        public VariablesTray Variables { get; private set; }

        /// <summary>
        /// Gets the variable watch tray.
        /// </summary>
        public VariableWatchTray VariableWatch { get; private set; }

        /// <summary>
        /// Gets the call stack tray.
        /// </summary>
        public CallStackTray CallStack { get; private set; }

        /// <summary>
        /// Gets the help card tray.
        /// </summary>
        public HelpCardTray HelpCard { get; private set; }

        /// <summary>
        /// Tab bar whose items map to ConsoleTray values; it reports clicks either as a change of
        /// tray or as a toggle of the selected one.
        /// </summary>
        public sealed class ConsolesTabTray : TabTray
        {
            /// <summary>
            /// Null when no ConsolesTab is selected. Setting a value with no matching tab,
            /// including null, leaves the selection unchanged.
            /// </summary>
            public ConsoleTray? SelectedTray
            {
                get => (this.SelectedItem as ConsolesTab)?.Tray;
                set
                {
                    var tabPage = this.Items.OfType<ConsolesTab>()
                                      .FirstOrDefault(t => t.Tray == value);

                    if (tabPage is not null)
                        base.SelectedItem = tabPage;
                }
            }

            public ConsolesTabTray()
                : base()
            {
                base.DockLocation = (ControlBarDockLocation)0xE820;
            }

            /// <summary>
            /// errorIconId is optional; a tab in error state without one shows its regular
            /// highlight icon, as every tab added by the panel constructor does.
            /// </summary>
            public void AddTab(ConsoleTray tray, string title, string iconId, string errorIconId = null)
            {
                var tab = new ConsolesTab(tray, title, iconId, errorIconId);
                AddTab(tab);
            }

            /// <summary>
            /// Does nothing when no tab exists for the tray.
            /// </summary>
            public void SetTabTitle(ConsoleTray tray, string text)
            {
                var tabPage = this.Items.OfType<ConsolesTab>()
                                  .FirstOrDefault(t => t.Tray == tray);

                if (tabPage is not null)
                   tabPage.Text = text;
            }

            /// <summary>
            /// Grouped tabs are created without an error icon id.
            /// </summary>
            public void AddGroupTab(ConsoleTray tray, string title, string iconId, string group)
            {
                var tab = new ConsolesTab(tray, title, iconId, null) { Group = group };
                AddTab(tab);
            }

            /// <summary>
            /// Looks the tab up by position, not by tray; an index past the end is ignored, but the
            /// bar is still invalidated so it repaints.
            /// </summary>
            public void HighlightTabError(int index, bool hasError)
            {
                if (this.Items.ElementAtOrDefault(index) is ConsolesTab tab)
                    tab.HasError = hasError;

                Invalidate();
            }

            /// <summary>
            /// Height is set after the base theme is applied, so a theme change also resizes the
            /// bar.
            /// </summary>
            public override void UpdateTheme()
            {
                base.UpdateTheme();
                this.Height = Theme.TrayHeight;
            }

            /// <summary>
            /// Tab that remembers its ConsoleTray and can switch to an error look with an optional
            /// dedicated icon.
            /// </summary>
            private sealed class ConsolesTab : Tab
            {
                private readonly string _errorIconId;
                Eto.Drawing.Icon? _errorIcon;

                public ConsoleTray Tray { get; }

                public override bool Highlighted
                {
                    get => base.Highlighted;
                    set
                    {
                        // ShowText and ShowBitmap are reset to null before a normal highlight is
                        // applied, undoing the forced display that HasError sets.
                        ShowText = null;
                        ShowBitmap = null;

                        base.Highlighted = value;
                    }
                }

                public bool HasError
                {
                    get => base.Highlighted;
                    // When true, text and icon are forced visible and the image becomes the error
                    // icon, or the highlight icon if none was loaded; when false, display returns
                    // to the defaults and the normal icon.
                    set
                    {
                        m_isHigh = value;

                        if (m_isHigh)
                        {
                            ShowText = true;
                            ShowBitmap = true;
                        }
                        else
                        {
                            ShowText = null;
                            ShowBitmap = null;
                        }

                        Image = m_isHigh ? _errorIcon ?? m_highIcon : m_icon;
                    }
                }

                public ConsolesTab(ConsoleTray tray, string title,
                                   string iconId, string? errorIconId = null)
                    : base(title, iconId)
                {
                    _errorIconId = errorIconId;
                    Tray = tray;
                }

                /// <summary>
                /// Loads the error icon only for tabs given an id. When the rendered width is at
                /// most the compact icon width, the compact icon is used as is; otherwise an icon
                /// scaled to the render size is requested. A failed lookup keeps the previously
                /// loaded icon.
                /// </summary>
                public override void UpdateTheme()
                {
                    base.UpdateTheme();

                    if (_errorIconId is null)
                        return;

                    var theme = ThemeRegistry.ActiveTheme;
                    var compact = theme.GetIconSize(IconSize.Compact);
                    var actual = GetRenderSize();

                    if (actual.Width <= compact.Width)
                    {
                        if (theme.TryGetIcon(_errorIconId, out var icon, IconStyle.Default, IconSize.Compact))
                            _errorIcon = icon;
                    }
                    else if (theme.TryGetIcon(_errorIconId, actual, out var scaled, IconStyle.Default, IconSize.Compact))
                        _errorIcon = scaled;
                }
            }

            public event ConsolesTrayChanged? Toggled;
            public event ConsolesTrayChanged? TrayChanged;

            protected override void OnMouseDown(MouseEventArgs e)
            {
                // The selection is captured before the base handler runs; if the click leaves the
                // same tab selected, it was a click on the active tab and raises Toggled instead
                // of a tray change.
                var selectedTray = this.SelectedTray;

                base.OnMouseDown(e);

                if (this.SelectedTray == selectedTray &&
                    this.SelectedItem is ConsolesTab tab)
                    Toggled?.Invoke(tab.Tray);
            }

            protected override void OnSelectedItemChanged()
            {
                // Raised for every selection change to a ConsolesTab, including ones made through
                // SelectedTray, which is why the ActiveTray setter detaches its handler first.
                base.OnSelectedItemChanged();

                if (this.SelectedItem is ConsolesTab tab)
                    TrayChanged?.Invoke(tab.Tray);
            }
        }

        /// <summary>
        /// Resets the terminal clears gone or closed error messages.
        /// </summary>
        public void ResetTerminal()
        {
            Terminal.ClearView();
            // After clearing, the Terminal tab highlight is recomputed from HasText instead of
            // being forced off.
            TrayBar.HighlightTab(0, Terminal.TextArea.HasText);
        }

        #endregion

        private void SetActiveTray(IState state)
        {
            var tray = state.ActiveConsole;
            // Switches only when the state's console differs from the hosted one, which avoids a
            // redundant reselection.
            if (tray != ActiveTray)
                ActiveTray = tray;
        }

        /// <summary>
        /// Swaps the hosted content only, while tab selection is left to the ActiveTray setter; a
        /// value with no case leaves the content unchanged.
        /// </summary>
        private void SetActiveTray(ConsoleTray tray)
        {
            switch (tray)
            {
                case ConsoleTray.Terminal:
                    _activeTray.Content = Terminal;
                    break;

                case ConsoleTray.Diagnostics:
                    _activeTray.Content = Diagnostics;
                    break;

                case ConsoleTray.Breakpoints:
                    _activeTray.Content = Breakpoints;
                    break;

                case ConsoleTray.Variables:
                    _activeTray.Content = Variables;
                    break;

                case ConsoleTray.Watch:
                    _activeTray.Content = VariableWatch;
                    break;

                case ConsoleTray.CallStack:
                    _activeTray.Content = CallStack;
                    break;

                case ConsoleTray.HelpCard:
                    _activeTray.Content = HelpCard;
                    break;
            }
        }

        /// <summary>
        /// Handles a user change of tab by running the matching toggle command with forceOpen true,
        /// so choosing a tab opens its tray instead of closing it. The hosted content is not
        /// changed here; it follows state through SetActiveTray when ActiveConsoleChanged is
        /// reported.
        /// </summary>
        private void OnTrayBarChanged(ConsoleTray tray)
        {
            switch (tray)
            {
                case ConsoleTray.Terminal:
                    _toggleTerminalTrayCommand.Execute(
                        new EditorLayoutToggleArgs(forceOpen: true));
                    break;

                case ConsoleTray.Diagnostics:
                    _toggleDiagsTrayCommand.Execute(
                        new EditorLayoutToggleArgs(forceOpen: true));
                    break;

                case ConsoleTray.Breakpoints:
                    _toggleDebugBreakpointsTrayCommand.Execute(
                        new EditorLayoutToggleArgs(forceOpen: true));
                    break;

                case ConsoleTray.Variables:
                    _toggleDebugVarsTrayCommand.Execute(
                        new EditorLayoutToggleArgs(forceOpen: true));
                    break;

                case ConsoleTray.Watch:
                    _toggleDebugVarWatchTrayCommand.Execute(
                        new EditorLayoutToggleArgs(forceOpen: true));
                    break;

                case ConsoleTray.CallStack:
                    _toggleDebugCallStackTrayCommand.Execute(
                        new EditorLayoutToggleArgs(forceOpen: true));
                    break;

                case ConsoleTray.HelpCard:
                    _toggleHelpCardTrayCommand.Execute(
                        new EditorLayoutToggleArgs(forceOpen: true));
                    break;
            }
        }

        private void OnTrayBarToggled(ConsoleTray tray)
        {
            // A click on the already selected tab toggles the whole console, whichever tray that
            // tab belongs to.
            _toggleConsoleCommmand.Execute();
        }

        /// <summary>
        /// Rebinds every debug tray to the given code from scratch, including the call stack's
        /// locked contexts and their visibility.
        /// </summary>
        private void SwapDebugTrays(IState state, IStateCode stateCode)
        {
            var activeCode = stateCode.Code;

            // Update breakpoints
            Breakpoints.View(activeCode);

            // Update variables
            Variables.View(activeCode);
            VariableWatch.View(activeCode);

            // Update call stack
            CallStack.View(activeCode, stateCode.LockedContexts, state.ShowContextLocks);
        }

        /// <summary>
        /// For example, Title "Diagnostics" with 3 entries gives "Diagnostics (3)"; with 0 entries
        /// the plain title is restored.
        /// </summary>
        private void UpdateDiagnosticsCount()
        {
            if (Diagnostics.Count > 0)
            {
                TrayBar.SetTabTitle(ConsoleTray.Diagnostics,
                    $"{Diagnostics.Title} ({Diagnostics.Count})");
            }
            else
                TrayBar.SetTabTitle(ConsoleTray.Diagnostics, Diagnostics.Title);
        }

        /// <summary>
        /// Applies at most one kind of change per call: a breakpoint change wins and returns, then
        /// a watch expression change, and only otherwise the debugger transition. If breakpoints
        /// and expressions change in the same update, only Breakpoints is refreshed.
        /// </summary>
        private void UpdateDebugTrays(IState state, IStateChange change, IStateCode stateCode)
        {
            var activeCode = stateCode.Code;

            if (change.Code.DebuggerBreakpointsChanged)
            {
                Breakpoints.View(activeCode);
                return;
            }

            if (change.Code.DebuggerExpressionsChanged)
            {
                VariableWatch.View(activeCode);
                return;
            }

            switch (change.Code.DebuggerChange)
            {
                // Attached, Paused and Detached forward to each tray's matching debug hook; Reset
                // re-views every tray as SwapDebugTrays does.
                case DebuggerStateChange.Attached:
                    Breakpoints.OnDebugStarted(activeCode);
                    Variables.OnDebugStarted(activeCode);
                    VariableWatch.OnDebugStarted(activeCode);
                    CallStack.OnDebugStarted(activeCode);
                    break;

                case DebuggerStateChange.Paused:
                    Breakpoints.OnDebugUpdated(activeCode);
                    Variables.OnDebugUpdated(activeCode);
                    VariableWatch.OnDebugUpdated(activeCode);
                    CallStack.OnDebugUpdated(activeCode, stateCode.LockedContexts,
                                             state.ShowContextLocks);
                    break;

                case DebuggerStateChange.Detached:
                    Breakpoints.OnDebugStopped(activeCode);
                    Variables.OnDebugStopped(activeCode);
                    VariableWatch.OnDebugStopped(activeCode);
                    CallStack.OnDebugStopped(activeCode);
                    break;

                case DebuggerStateChange.Reset:
                    Breakpoints.View(activeCode);
                    Variables.View(activeCode);
                    VariableWatch.View(activeCode);
                    CallStack.View(activeCode, stateCode.LockedContexts,
                                   state.ShowContextLocks);
                    break;
            }
        }

        private void ResetDebugTrays()
        {
            // Clears the four debugger trays only; the help card is cleared by the preview logic
            // in UpdateState.
            Breakpoints.ClearView();
            Variables.ClearView();
            VariableWatch.ClearView();
            CallStack.ClearView();
        }
    }
}
