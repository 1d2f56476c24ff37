/*
 * Provides the reduced editor view model. It fixes the generic editor base to the Mini
 * sub-view-models and adds search and replace bar flags, dashboard and compact layout flags, and
 * tray persistence. The two bars are gated by the search model's CanSearch and CanReplace and kept
 * consistent: showing replace forces search on, hiding search hides replace, and showing search
 * again restores the last replace choice. Each layout flag is written into the bound RCE's active
 * options after m_skipOptionsTrigger is set, so the next OnLayoutOptionsChanged returns early. Any
 * other options change is read back into the flags. Opening a workspace applies its stored trays
 * and visibility, and closing writes the trays back.
 */
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects
{
    /// <summary>
    /// The type arguments fix which sub-view-model classes the base works with, and the Create
    /// overrides below return instances of exactly those classes.
    /// </summary>
    public class MiniEditorVM : EditorVM<MiniCommandsVM, MiniActionsVM, MiniCodesVM, MiniMenuBarVM, MiniPromptsVM, MiniSearchVM, MiniTemplatesVM, MiniExamplesVM>, IMiniEditor
    {
        #region Presentation

        protected bool m_showSearchBar;
        protected bool m_showReplaceBar;

        /// <summary>
        /// Stores the last choice made through the ShowReplaceBar setter. SetReplaceBar does not
        /// update it, so hiding replace as a side effect of hiding search keeps the choice for when
        /// search is shown again.
        /// </summary>
        protected bool m_showReplaceBarLast;
        /// <summary>
        /// The dashboard starts shown. The other flags start false until options or the user change
        /// them.
        /// </summary>
        protected bool m_showDashboard = true;
        protected bool m_compactDashboard;
        protected bool m_compactTabs;
        protected bool m_compactBrowser;
        protected bool m_compactConsole;

        /// <summary>
        /// The explicit interface members expose the base sub-view-models through the IMiniEditor
        /// types.
        /// </summary>
        IMiniCommands IMiniEditor.Commands => base.Commands;

        IMiniExamples IMiniEditor.Examples => base.Examples;

        /// <summary>
        /// Change the shown side tray.
        /// </summary>
        public override BrowserTray CurrentBrowser
        {
            get { return m_browser; }
            set
            {
                // None, Welcome and Tests are refused silently and the current tray is kept. For
                // example, setting Tests while Explorer is shown leaves Explorer in place.
                if (value is BrowserTray.None or BrowserTray.Welcome or BrowserTray.Tests)
                    return;
                
                if (m_browser != value)
                {
                    m_browser = value;
                    OnCurrentBrowserChanged();
                }
            }
        }
        
        public bool ShowSearchBar
        { 
            get { return m_showSearchBar; }
            set
            {
                // Turning the bar on is refused while searching is unavailable. Turning it off is
                // always allowed.
                if (value && !m_search.CanSearch)
                    return;

                if (m_showSearchBar != value)
                {
                    m_showSearchBar = value;
                    OnPropertyChanged(nameof(ShowSearchBar));
                    OnShowSearchBarChanged();
                }
            }
        }
        public bool ShowReplaceBar
        {
            get { return m_showReplaceBar; }
            set
            {
                if (value && !m_search.CanReplace)
                    return;

                // A real change records the choice in m_showReplaceBarLast and then applies it.
                // The same value does neither.
                if (m_showReplaceBar != value)
                    SetReplaceBar(m_showReplaceBarLast = value);
            }
        }

        public bool ShowDashboard
        {
            get { return m_showDashboard; }
            set
            {
                if (m_showDashboard != value)
                {
                    m_showDashboard = value;
                    OnShowDashboardChanged();
                }
            }
        }
        /// <summary>
        /// Each layout flag setter changes the field only on a real change. Its handler then
        /// notifies the UI and writes the value into the active options.
        /// </summary>
        public bool CompactDashboard
        {
            get { return m_compactDashboard; }
            set
            {
                if (m_compactDashboard != value)
                {
                    m_compactDashboard = value;
                    OnCompactDashboardChanged();
                }
            }
        }
        public bool CompactTabs
        {
            get { return m_compactTabs; }
            set
            {
                if (m_compactTabs != value)
                {
                    m_compactTabs = value;
                    OnCompactTabsChanged();
                }
            }
        }
        public bool CompactBrowser
        {
            get { return m_compactBrowser; }
            set
            {
                if (m_compactBrowser != value)
                {
                    m_compactBrowser = value;
                    OnCompactBrowserChanged();
                }
            }
        }
        public bool CompactConsole
        {
            get { return m_compactConsole; }
            set
            {
                if (m_compactConsole != value)
                {
                    m_compactConsole = value;
                    OnCompactConsoleChanged();
                }
            }
        }

        #endregion
        // **********************************************************************

        #region Constructors

        public MiniEditorVM(ThemeRegistry themes, LaunchOptions options) : base(options)
        {
            // Bidirectional binding to controller interactions.
            Bind<IMiniCommands>(c => m_menus.Commands = c, this, nameof(Commands));

            // When the search model loses a capability, the matching handler closes the bar that
            // can no longer work.
            Bind(OnCanSearchChanged, m_search, nameof(m_search.CanSearch));
            Bind(OnCanReplaceChanged, m_search, nameof(m_search.CanReplace));

            // Set defaults. Will be overridden upon opening a workspace
            CurrentBrowser = BrowserTray.Explorer;
            // These defaults go through the property setters, and Open later replaces them with
            // the workspace's stored trays.
            CurrentConsole = ConsoleTray.Terminal;

            // The returned result is not awaited, so construction continues while the commands
            // bind.
            m_commands.BindCommandsAsync();

            ThemeRegistry = themes;
        }

        #endregion
        // **********************************************************************

        #region Binding

        public override void Open(Workspace workspace)
        {
            // Trays and visibility are applied before base.Open. A stored browser tray of None,
            // Welcome or Tests is ignored by the CurrentBrowser setter.
            CurrentBrowser = workspace.State.BrowserTray;
            ShowBrowser = workspace.Options.ShowBrowser ?? false;

            CurrentConsole = workspace.State.ConsoleTray;
            // The console is shown only when the options ask for it and codes exist. A null option
            // counts as hidden.
            ShowConsole = (workspace.Options.ShowConsole ?? false) && m_codes.HasCodes;

            base.Open(workspace);
        }

        public override void Close()
        {
            if (HasWorkspace)
            {
                // The current trays are saved into the workspace state only while a workspace is
                // open, and before the base closes it.
                m_workspace.State.BrowserTray = CurrentBrowser;
                m_workspace.State.ConsoleTray = CurrentConsole;
            }

            base.Close(); 
        }

        #endregion
        // **********************************************************************

        #region Building

        protected override MiniCommandsVM CreateCommands() => new MiniCommandsVM(this);
        protected override MiniActionsVM CreateActions() => new MiniActionsVM();
        protected override MiniCodesVM CreateCodes() => new MiniCodesVM();
        protected override MiniMenuBarVM CreateMenuBar() => new MiniMenuBarVM();
        protected override MiniPromptsVM CreatePrompts() => new MiniPromptsVM();
        protected override MiniSearchVM CreateSearch() => new MiniSearchVM();
        protected override MiniTemplatesVM CreateTemplates() => new MiniTemplatesVM();
        protected override MiniExamplesVM CreateExamples() => new MiniExamplesVM();

        #endregion
        // **********************************************************************

        #region Events

        protected override void OnLayoutOptionsChanged()
        {
            // The flag is consumed here. This returns only once, for the options change this view
            // model caused itself.
            if (m_skipOptionsTrigger)
            {
                m_skipOptionsTrigger = false;
                return;
            }

            base.OnLayoutOptionsChanged();

            // The fields are assigned directly, not through the properties, so the On...Changed
            // handlers do not write the values back into options. Only property notifications are
            // raised. This needs a bound RCE.
            m_showDashboard = (_rce as RCE).ActiveOptions.ShowDashboard;
            OnPropertyChanged(nameof(ShowDashboard));

            m_compactDashboard = (_rce as RCE).ActiveOptions.CompactDashboard;
            OnPropertyChanged(nameof(CompactDashboard));

            m_compactTabs = (_rce as RCE).ActiveOptions.CompactTabs;
            OnPropertyChanged(nameof(CompactTabs));

            m_compactBrowser = (_rce as RCE).ActiveOptions.CompactBrowser;
            OnPropertyChanged(nameof(CompactBrowser));

            m_compactConsole = (_rce as RCE).ActiveOptions.CompactConsole;
            OnPropertyChanged(nameof(CompactConsole));
        }

        protected override void OnControlBoardChanged()
        {
            base.OnControlBoardChanged();

            // With no control board nothing is refreshed and no state change is triggered.
            var cb = (_rce as RCE).ActiveStyle.ControlBoard;

            if (null != cb)
            {
                // The dashboard is refreshed with the current theme and compact flag, the menu
                // with the theme only, and then listeners are told that the current state changed.
                cb.DashboardController.Refresh(Theme, CompactDashboard);
                cb.MenuController.Refresh(Theme);

                (_rce as RCE).ActiveState.Trigger(StateScope.CurrentStateChange);
            }
        }

        protected override void OnShowBrowserChanged()
        {
            base.OnShowBrowserChanged();

            // Whenever browser visibility changes while the Search tray is selected, an open
            // search bar is closed.
            if (BrowserTray.Search == CurrentBrowser && ShowSearchBar)
                ShowSearchBar = false;
        }

        protected virtual void OnCanSearchChanged()
        {
            // Nothing changes when searching becomes available. Only losing the capability closes
            // the bar.
            if (!m_search.CanSearch)
            {
                if (ShowSearchBar)
                    ShowSearchBar = false;
            }
        }

        protected virtual void OnCanReplaceChanged()
        {
            if (!m_search.CanReplace)
            {
                if (ShowReplaceBar)
                    ShowReplaceBar = false;
            }
        }

        protected virtual void OnShowSearchBarChanged()
        {
            // Restores the saved replace choice. For example, if the user shows replace (search is
            // forced on and the saved choice becomes true) and then hides search, replace is
            // hidden and the saved choice stays true, so showing search again brings replace back.
            if (m_showSearchBar)
            {
                SetReplaceBar(m_showReplaceBarLast);
            }
            else
            {
                // Hiding search also hides replace through SetReplaceBar, which leaves the saved
                // choice untouched.
                if (m_showReplaceBar)
                    SetReplaceBar(false);
            }

        }
        protected virtual void OnShowReplaceBarChanged()
        {
            if (m_showReplaceBar)
            {
                // Setting ShowSearchBar runs OnShowSearchBarChanged, which calls SetReplaceBar
                // with the saved choice once more. The chain stops there because search is now on.
                if (!m_showSearchBar)
                    ShowSearchBar = true;
            }
        }

        protected virtual void OnShowDashboardChanged()
        {
            // The UI is notified first. The flag is then pushed into options after setting
            // m_skipOptionsTrigger, so the next OnLayoutOptionsChanged returns early instead of
            // re-reading every flag. With no bound RCE, only the notification happens.
            OnPropertyChanged(nameof(ShowDashboard));

            if ((_rce as RCE)?.ActiveOptions is RCEOptions options)
            {
                m_skipOptionsTrigger = true;
                options.ShowDashboard = m_showDashboard;
            }
        }

        protected virtual void OnCompactDashboardChanged()
        {
            OnPropertyChanged(nameof(CompactDashboard));

            if ((_rce as RCE)?.ActiveOptions is RCEOptions options)
            {
                m_skipOptionsTrigger = true;
                options.CompactDashboard = m_compactDashboard;
            }
        }
        protected virtual void OnCompactTabsChanged()
        {
            OnPropertyChanged(nameof(CompactTabs));

            if ((_rce as RCE)?.ActiveOptions is RCEOptions options)
            {
                m_skipOptionsTrigger = true;
                options.CompactTabs = m_compactTabs;
            }
        }

        protected virtual void OnCompactBrowserChanged()
        {
            OnPropertyChanged(nameof(CompactBrowser));

            if ((_rce as RCE)?.ActiveOptions is RCEOptions options)
            {
                m_skipOptionsTrigger = true;
                options.CompactBrowser = m_compactBrowser;
            }
        }

        protected virtual void OnCompactConsoleChanged()
        {
            OnPropertyChanged(nameof(CompactConsole));

            if ((_rce as RCE)?.ActiveOptions is RCEOptions options)
            {
                m_skipOptionsTrigger = true;
                options.CompactConsole = m_compactConsole;
            }
        }

        /// <summary>
        /// Assigns and notifies without an equality check and without touching
        /// m_showReplaceBarLast, so side-effect hides keep the user's saved choice.
        /// </summary>
        protected void SetReplaceBar(bool show)
        {
            m_showReplaceBar = show;
            OnPropertyChanged(nameof(ShowReplaceBar));
            OnShowReplaceBarChanged();
        }

        #endregion
    }
}
