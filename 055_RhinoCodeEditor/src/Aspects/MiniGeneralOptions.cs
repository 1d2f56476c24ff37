/*
 * Holds the mini editor's five layout toggles on top of the shared general options: show
 * dashboard, compact dashboard, compact script tabs, compact browser and compact console. Each
 * toggle is a three-way aspect whose Default comes from the matching field's initial value. Edits
 * stay in the aspects until ApplyAspectChanges or ResetAspectChanges runs. SetOptionsFromAspects
 * then copies the resolved values into the bool properties, which raise change events. These
 * toggles are stored under this editor's own preference group, while the base class uses the
 * shared group passed to it.
 */
using System;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Localization = Rhino.UI.Localization;


namespace RhinoCodeEditor.Aspects
{
    public class MiniGeneralOptions : EditorGeneralOptionsVM, IMiniGeneralOptions
    {
        /// <summary>
        /// Key suffixes appended to m_prefGroup; with a group of "mini" the first key becomes
        /// "mini.showDashboard".
        /// </summary>
        protected const string PREFS_KEY_SHOW_DASHBRD = ".showDashboard";
        protected const string PREFS_KEY_COMPACT_DASH = ".compactDashboard";
        protected const string PREFS_KEY_COMPACT_TABS = ".compactTabs";
        protected const string PREFS_KEY_COMPACT_BWSR = ".compactBrowser";
        protected const string PREFS_KEY_COMPACT_CNSL = ".compactConsole";


        /// <summary>
        /// Prefix for this class's own preference keys, set once in the constructor and kept apart
        /// from the shared group handed to the base.
        /// </summary>
        protected readonly string m_prefGroup;


        /// <summary>
        /// Localized header text; the setter is protected so subclasses can replace it.
        /// </summary>
        public string MiniOptionHeader { get; protected set; } = Localization.LocalizeString("Options", 442);



        /// <summary>
        /// ValueOrDefault on each aspect is a nullable bool, read through ?? with the matching
        /// field as fallback.
        /// </summary>
        public Rhino.Runtime.Code.Editor.Aspects.IToggle3WayAspect ShowDashboardAspect { get; protected set; }

        public Rhino.Runtime.Code.Editor.Aspects.IToggle3WayAspect CompactDashboardAspect { get; protected set; }

        public Rhino.Runtime.Code.Editor.Aspects.IToggle3WayAspect CompactTabsAspect { get; protected set; }

        public Rhino.Runtime.Code.Editor.Aspects.IToggle3WayAspect CompactBrowserAspect { get; protected set; }

        public Rhino.Runtime.Code.Editor.Aspects.IToggle3WayAspect CompactConsoleAspect { get; protected set; }




        protected string m_showDashboardText = Localization.LocalizeString("Show Dashboard", 421);
        protected string m_showDashboardTip = Localization.LocalizeString("Show or hide the main script editor toolbar", 422);

        protected string m_compactDashboardText = Localization.LocalizeString("Compact Dashboard", 423);
        protected string m_compactDashboardTip = Localization.LocalizeString("By using smaller icons on main toolbar", 424);

        protected string m_compactTabsText = Localization.LocalizeString("Compact Script Tabs", 427);
        protected string m_compactTabsTip = Localization.LocalizeString("By only showing script tabs when there is more than one script open", 430);
        /// <summary>
        /// Passed only to CompactDashboardAspect, as its third text.
        /// </summary>
        protected string m_compactTabsDisabled = Localization.LocalizeString("Dashboard Disabled", 431);

        protected string m_compactBrowserText = Localization.LocalizeString("Compact Browser", 434);
        protected string m_compactBrowserTip = Localization.LocalizeString("By moving the browser selector tabs to status tray area", 437);

        protected string m_compactConsoleText = Localization.LocalizeString("Compact Console", 440);
        protected string m_compactConsoleTip = Localization.LocalizeString("By moving the console selector tabs to status tray area", 441);



        /// <summary>
        /// These initial values become the aspects' defaults in the constructor, so ShowDashboard,
        /// CompactBrowser and CompactTabs start true and the other two false. Each field is also
        /// the fallback whenever its aspect yields null.
        /// </summary>
        protected bool m_showDashboard = true;
        public bool ShowDashboard
        {
            get { return m_showDashboard; }
            // Raises a change event only when the value really changes; the four properties below
            // follow the same pattern.
            protected set
            {
                if (m_showDashboard != value)
                {
                    m_showDashboard = value;
                    OnPropertyChanged(nameof(ShowDashboard));
                }
            }
        }

        protected bool m_compactDashboard = false;
        public bool CompactDashboard
        {
            get { return m_compactDashboard; }
            protected set
            {
                if (m_compactDashboard != value)
                {
                    m_compactDashboard = value;
                    OnPropertyChanged(nameof(CompactDashboard));
                }
            }
        }

        protected bool m_compactBrowser = true;
        public bool CompactBrowser
        {
            get { return m_compactBrowser; }
            protected set
            {
                if (m_compactBrowser != value)
                {
                    m_compactBrowser = value;
                    OnPropertyChanged(nameof(CompactBrowser));
                }
            }
        }

        protected bool m_compactTabs = true;
        public bool CompactTabs
        {
            get { return m_compactTabs; }
            protected set
            {
                if (m_compactTabs != value)
                {
                    m_compactTabs = value;
                    OnPropertyChanged(nameof(CompactTabs));
                }
            }
        }

        protected bool m_compactConsole = false;
        public bool CompactConsole
        {
            get { return m_compactConsole; }
            protected set
            {
                if (m_compactConsole != value)
                {
                    m_compactConsole = value;
                    OnPropertyChanged(nameof(CompactConsole));
                }
            }
        }


        /// <summary>
        /// prefGroup keys the mini toggles; sharedPrefGroup goes to the base options.
        /// </summary>
        public MiniGeneralOptions(string prefGroup, string sharedPrefGroup) :
            base(sharedPrefGroup)
        {
            m_prefGroup = prefGroup;


            ShowDashboardAspect = new EditorToggle3VM(m_showDashboardText, m_showDashboardTip);
            ShowDashboardAspect.Default = m_showDashboard;

            CompactDashboardAspect = new EditorToggle3VM(
                m_compactDashboardText, m_compactDashboardTip, m_compactTabsDisabled);
            CompactDashboardAspect.Default = m_compactDashboard;
            // Keeps CompactDashboardAspect enabled only while the dashboard is shown. A
            // ValueOrDefault of false disables it, and null falls back to m_showDashboard, which
            // starts true.
            Bind<bool?>(v =>
            {
                CompactDashboardAspect.Enabled = v ?? m_showDashboard;
            }, ShowDashboardAspect, nameof(ShowDashboardAspect.ValueOrDefault));

            CompactTabsAspect = new EditorToggle3VM(
                m_compactTabsText, m_compactTabsTip);
            CompactTabsAspect.Default = m_compactTabs;

            CompactBrowserAspect = new EditorToggle3VM(
                m_compactBrowserText, m_compactBrowserTip);
            CompactBrowserAspect.Default = m_compactBrowser;

            CompactConsoleAspect = new EditorToggle3VM(
                m_compactConsoleText, m_compactConsoleTip);
            CompactConsoleAspect.Default = m_compactConsole;
        }

        /// <summary>
        /// Base edits are skipped first, then each mini toggle's edit.
        /// </summary>
        public override void SkipChanges()
        {
            base.SkipChanges();


            ShowDashboardAspect.Skip();

            CompactDashboardAspect.Skip();
            CompactTabsAspect.Skip();
            CompactBrowserAspect.Skip();
            CompactConsoleAspect.Skip();
        }

        /// <summary>
        /// Writes the base prefs, then each toggle under m_prefGroup plus its suffix.
        /// </summary>
        public override void StorePrefs(Rhino.Runtime.Code.Editor.Aspects.IAspectPrefs prefs)
        {
            base.StorePrefs(prefs);

            SetPref(prefs, ShowDashboardAspect, m_prefGroup + PREFS_KEY_SHOW_DASHBRD);
            SetPref(prefs, CompactDashboardAspect, m_prefGroup + PREFS_KEY_COMPACT_DASH);
            SetPref(prefs, CompactTabsAspect, m_prefGroup + PREFS_KEY_COMPACT_TABS);
            SetPref(prefs, CompactBrowserAspect, m_prefGroup + PREFS_KEY_COMPACT_BWSR);
            SetPref(prefs, CompactConsoleAspect, m_prefGroup + PREFS_KEY_COMPACT_CNSL);
        }

        /// <summary>
        /// Unlike StorePrefs, the base call comes last here, after the five mini toggles are loaded
        /// from their keys.
        /// </summary>
        public override void LoadPrefs(IAspectPrefs prefs)
        {
            LoadPref(prefs, ShowDashboardAspect, m_prefGroup + PREFS_KEY_SHOW_DASHBRD);
            LoadPref(prefs, CompactDashboardAspect, m_prefGroup + PREFS_KEY_COMPACT_DASH);
            LoadPref(prefs, CompactTabsAspect, m_prefGroup + PREFS_KEY_COMPACT_TABS);
            LoadPref(prefs, CompactBrowserAspect, m_prefGroup + PREFS_KEY_COMPACT_BWSR);
            LoadPref(prefs, CompactConsoleAspect, m_prefGroup + PREFS_KEY_COMPACT_CNSL);


            base.LoadPrefs(prefs);
        }


        /// <summary>
        /// Applies the base and mini toggles, then pushes the resolved values into the properties
        /// so listeners see the new layout.
        /// </summary>
        protected override void ApplyAspectChanges()
        {
            base.ApplyAspectChanges();

            ShowDashboardAspect.Apply();

            CompactDashboardAspect.Apply();
            CompactTabsAspect.Apply();
            CompactBrowserAspect.Apply();
            CompactConsoleAspect.Apply();


            SetOptionsFromAspects();
        }

        /// <summary>
        /// Same order as ApplyAspectChanges; the final SetOptionsFromAspects brings the properties
        /// back in line with the reset aspects.
        /// </summary>
        protected override void ResetAspectChanges()
        {
            base.ResetAspectChanges();

            ShowDashboardAspect.Reset();

            CompactDashboardAspect.Reset();
            CompactTabsAspect.Reset();
            CompactBrowserAspect.Reset();
            CompactConsoleAspect.Reset();


            SetOptionsFromAspects();
        }

        /// <summary>
        /// A null ValueOrDefault assigns the field's own value, so the setter sees no change and
        /// raises nothing. For example, CompactTabs true with a null aspect stays true without an
        /// event.
        /// </summary>
        protected void SetOptionsFromAspects()
        {
            ShowDashboard = ShowDashboardAspect.ValueOrDefault ?? m_showDashboard;

            CompactDashboard = CompactDashboardAspect.ValueOrDefault ?? m_compactDashboard;
            CompactTabs = CompactTabsAspect.ValueOrDefault ?? m_compactTabs;
            CompactBrowser = CompactBrowserAspect.ValueOrDefault ?? m_compactBrowser;
            CompactConsole = CompactConsoleAspect.ValueOrDefault ?? m_compactConsole;
        }

        /// <summary>
        /// Disposes the five aspects the constructor created, then lets the base dispose its own.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ShowDashboardAspect.Dispose();

                CompactDashboardAspect.Dispose();
                CompactTabsAspect.Dispose();
                CompactBrowserAspect.Dispose();
                CompactConsoleAspect.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
