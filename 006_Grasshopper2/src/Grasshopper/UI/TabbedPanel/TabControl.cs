/*
 * Shows a strip of tabs, with one tab for each chapter of a Composition that has visible items.
 * Below the strip is a row of panels for the active tab's sections, and under that is a sizing
 * bar. The raw Composition is passed through layout rules ("None", "Default" or named *.rules
 * files in an optional settings folder) to produce _organisationʺ. PerformTabLayout rebuilds the
 * tab labels from _organisationʺ, so ApplyLoadedRules must run before it. LayoutTabs and
 * LayoutPanels then position tabs, overflow groups and panels under a lock that drawing also
 * takes. Mouse input drives a small Mode state machine for tab panning, item click or drag-drop,
 * and snapping the row count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Framework;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Tooltip;
using Grasshopper.UI.Flex;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI;
using System.IO;

namespace Grasshopper.UI.TabbedPanel
{
    public sealed class TabControl : FlexControl
    {
        /// <summary>
        /// Begin* states are set on mouse down and become the matching active state on the first
        /// qualifying move. MouseUpHandler always resets the mode to None.
        /// </summary>
        enum Mode
        {
            None,
            TabBeginPan,
            TabPanning,
            ItemBeginDrag,
            ItemDragging,
            ControlBeginResize,
            ControlResizing,
        }

        /// <summary>
        /// Number of item rows per panel, kept in 0..10 by RowCount and persisted as "RowCount"
        /// when a settings file exists.
        /// </summary>
        int _rows;
        /// <summary>
        /// Raw composition as assigned through Organisation, before any rules are applied.
        /// </summary>
        Composition _organisation;
        /// <summary>
        /// Composition after LoadedRules have been applied. It is null until ApplyLoadedRules runs,
        /// and PerformTabLayout shows no tabs while it is null.
        /// </summary>
        Composition _organisationʺ;
        /// <summary>
        /// Horizontal start of the first tab in pixels. It is only ever written through the
        /// clamping TabOffset setter.
        /// </summary>
        float _tabOffset;
        Mode _mode;
        /// <summary>
        /// TabOffset and mouse location captured at mouse down, so that panning measures the
        /// horizontal distance from the press point.
        /// </summary>
        float _offsetAtStart;
        PointF _mouseDownAtStart;
        /// <summary>
        /// Item under the mouse or being pressed. It is passed to CurrentPanels.DrawAll for
        /// highlighting and read by MouseUpHandler to report a click.
        /// </summary>
        TabItem _indicatedItem;
        /// <summary>
        /// At most one rules editor is open at a time; its Closed handler sets this back to null.
        /// </summary>
        RulesEditor _rulesEditor;
        TabPanelDropdown _dropdown;
        /// <summary>
        /// Offset from the parent window's location to the dropdown's location, captured when the
        /// dropdown opens and reapplied whenever the parent moves or resizes.
        /// </summary>
        Size _dropDownOffset;
        /// <summary>
        /// Shared by LayoutTabs, LayoutPanels and DrawHandler so that the tab and panel collections
        /// are never rebuilt while they are being drawn.
        /// </summary>
        readonly object _layoutLock = new object();

        /// <summary>
        /// Overflow groups reused by every layout pass: A holds tabs scrolled off the left edge and
        /// D tabs off the right edge. B and C hold tabs covered when the active tab is pinned
        /// inside the boundary.
        /// </summary>
        readonly TabGroup _groupA = new TabGroup();
        readonly TabGroup _groupB = new TabGroup();
        readonly TabGroup _groupC = new TabGroup();
        readonly TabGroup _groupD = new TabGroup();

        /// <summary>
        /// No settings folder, two rows and no default rules, so nothing is persisted and
        /// LoadedRules becomes Rules.Empty.
        /// </summary>
        public TabControl() : this(null, 2, null)
        {
        }

        /// <summary>
        /// SettingsFolder must be assigned first, because UpdateLoadedRules and the row count
        /// lookup both read it. No tabs appear until Organisation is assigned, since _organisationʺ
        /// stays null here.
        /// </summary>
        public TabControl(string name, int defaultRows, Rules defaultRules)
        {
            // A null or whitespace name yields no folder, which turns off persistence of the row
            // count and of custom rule sets.
            SettingsFolder = SetupFolder(name);

            DefaultRules = defaultRules;
            UpdateLoadedRules();

            // Without a settings folder SettingsFile is null, so the row count comes straight from
            // defaultRows.
            _rows = SettingsFile?.Get("RowCount", defaultRows) ?? defaultRows;
            AllowPan = false;
            AllowZoom = false;

            // AllTabs holds every chapter label. CurrentTabs holds the ordered labels and overflow
            // groups actually laid out, and CurrentPanels holds the panels of the active tab.
            AllTabs = new TabLabels();
            CurrentTabs = new TabLayout();
            CurrentPanels = new TabPanels();

            TabPreview = true;

            // Application.Instance.Invoke runs the relayout on the UI thread, whichever thread
            // raised the name change.
            CurrentTabs.NameChanged += (_, __) =>
                Application.Instance.Invoke(() =>
                {
                    LayoutTabs();
                    Invalidate();
                });

            CurrentPanels.NameChanged += (_, __) =>
                Application.Instance.Invoke(() =>
                {
                    Invalidate();
                });

            // Setup handlers:

            Draw += DrawHandler;
            Load += LoadHandler;

            MouseDown += MouseDownHandler;
            MouseMove += MouseMoveHandler;
            MouseUp += MouseUpHandler;

            MouseEnter += MouseEnterHandler;
            MouseLeave += MouseLeaveHandler;
            MouseHover += MouseHoverHandler;

            // Losing focus closes any open panel dropdown.
            LostFocus += (_, __) =>
            {
                CloseDropdown();
            };

            PopulateContextMenu += PopulateMenuHandler;

            SizeChanged += SizeChangedHandler;

            // Default settings:

            TabOffset = 0f;
            // Drag data defaults to the item's Guid as text followed by a single space.
            DragDropDataHandler = DefaultDragFunctionality;

            // Keep up to date:

            Settings.PrimaryUiLang.Changed += (_, __) => this.InvalidateSafe();

            // A change of layout constants can change the control height for the same row count,
            // so the height is recomputed before relayout.
            Layout.LayoutConstantsChanged += (_, __) =>
                Application.Instance.Invoke(() =>
                {
                    Height = Layout.HeightOfControl(RowCount);
                    LayoutTabs();
                    LayoutPanels();
                    Invalidate();
                });

            // Rebuilds the labels from the already ruled organisation; the rules are not
            // reapplied.
            Settings.ShowObscure.Changed +=
                (_, __) =>
                {
                    PerformTabLayout();
                };
        }

        /// <summary>
        /// Returns null for a null or whitespace name, which leaves the control without persistent
        /// settings.
        /// </summary>
        static SettingsFolder SetupFolder(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;
            else
                return new SettingsFolder(name);
        }

        /// <summary>
        /// For a given id the result is a DataObject whose Text is the id's string form plus a
        /// trailing space.
        /// </summary>
        DataObject DefaultDragFunctionality(Guid id)
        {
            return new DataObject()
            {
                Text = id.ToString() + " ",
            };
        }

        /// <summary>
        /// The height is set once the control loads, from the row count read in the constructor.
        /// </summary>
        void LoadHandler(object sender, EventArgs e)
        {
            Height = Layout.HeightOfControl(RowCount);
        }

        /// <summary>
        /// Fires on any resize: the tab offset is reclamped to the new width before tabs and panels
        /// are rebuilt.
        /// </summary>
        void SizeChangedHandler(object sender, EventArgs e)
        {
            // Reassigning runs the setter, which clamps the offset against the current width and
            // tab widths.
            TabOffset = TabOffset; // make sure we're in bounds…
            LayoutTabs();
            LayoutPanels();
            Invalidate();
        }

        public SettingsFolder SettingsFolder { get; }

        /// <summary>
        /// Calls GetSettings("Control") on every access, and is null whenever there is no settings
        /// folder.
        /// </summary>
        public SettingsFile SettingsFile
        {
            get
            {
                if (SettingsFolder == null) return null;
                return SettingsFolder.GetSettings("Control");
            }
        }

        /// <summary>
        /// Case-insensitive matches of "none" or "default" are normalised to canonical casing; for
        /// example, a stored "DEFAULT" reads back as "Default". A missing or blank value falls back
        /// to "Default" when DefaultRules is non-null, otherwise to "None". Custom names are
        /// returned as stored. The setter does nothing without a settings file.
        /// </summary>
        internal string CurrentRuleSetName
        {
            get
            {
                string defaultValue = (DefaultRules == null) ? "None" : "Default";
                if (SettingsFile == null) return defaultValue;

                string value = SettingsFile.Get("CurrentRuleSet", defaultValue);

                if (string.IsNullOrWhiteSpace(value)) return defaultValue;

                if (string.Equals(value, "None", StringComparison.OrdinalIgnoreCase))
                    return "None";
                if (string.Equals(value, "Default", StringComparison.OrdinalIgnoreCase))
                    return "Default";

                return value;
            }
            set
            {
                if (SettingsFile == null) return;

                if (string.Equals(value, "None", StringComparison.OrdinalIgnoreCase))
                    value = "None";
                if (string.Equals(value, "Default", StringComparison.OrdinalIgnoreCase))
                    value = "Default";

                SettingsFile.Set("CurrentRuleSet", value);
            }
        }

        /// <summary>
        /// "Default" resolves to the "None" set when DefaultRules is null or empty. Any other name
        /// is loaded from the settings folder.
        /// </summary>
        internal NamedRules CurrentRuleSet
        {
            get
            {
                NamedRules DefaultOrNull()
                {
                    if (DefaultRules == null || DefaultRules.Count == 0) return new NamedRules("None", null);
                    return new NamedRules("Default", DefaultRules);
                }

                string name = CurrentRuleSetName;

                if (name.Equals("None", StringComparison.OrdinalIgnoreCase))
                    return new NamedRules("None", null);
                if (name.Equals("Default", StringComparison.OrdinalIgnoreCase))
                    return DefaultOrNull();
                
                return NamedRules.Load(SettingsFolder, name);
            }
        }

        /// <summary>
        /// Yields "None" first, then "Default" only when DefaultRules has entries, then one loaded
        /// set per custom rules file.
        /// </summary>
        internal IEnumerable<NamedRules> AllRuleSets
        {
            get
            {
                yield return new NamedRules("None", null);

                if (DefaultRules != null && DefaultRules.Count > 0)
                    yield return new NamedRules("Default", DefaultRules);

                foreach (var name in CustomRuleSetNames)
                    yield return NamedRules.Load(SettingsFolder, name);
            }
        }

        /// <summary>
        /// Yields nothing without a settings folder; otherwise yields the names returned for the
        /// "*.rules" pattern, unchanged.
        /// </summary>
        internal IEnumerable<string> CustomRuleSetNames
        {
            get
            {
                if (SettingsFolder == null) yield break;
                var files = SettingsFolder.FileNames("*.rules");
                foreach (var file in files)
                    yield return file;
            }
        }

        /// <summary>
        /// Returns false only for a null ruleset. It throws when there is no settings folder, or
        /// when the ruleset's Predefined flag is set. When the added set is active after the
        /// optional switch, it replaces LoadedRules and the tabs are rebuilt.
        /// </summary>
        internal bool AddRuleSet(NamedRules ruleset, bool makeActive)
        {
            if (ruleset == null) return false;

            if (SettingsFolder == null) 
                throw new InvalidOperationException(
                    $"Rulesets may only be added to {nameof(TabControl)} if the SettingsFolder is not null.");

            if (ruleset.Predefined) 
                throw new ArgumentException($"Custom rulesets may not be named '{ruleset.Name}'.");

            // Stores the ruleset's text under its name in the settings folder, replacing any
            // earlier text of the same name.
            SettingsFolder.SetText(ruleset.Name, ruleset.ToString());

            if (makeActive) CurrentRuleSetName = ruleset.Name;

            // The match is case-insensitive, so a set saved under a different casing of the active
            // name still becomes the loaded rules.
            if (CurrentRuleSetName.Equals(ruleset.Name, StringComparison.OrdinalIgnoreCase))
            {
                LoadedRules = ruleset.Rules;
                ApplyLoadedRules();
                PerformTabLayout();
            }
            else
            {
                // Apply the loaded rules on the off-chance someone gave the same name
                // for a new ruleset, that was selected for the first time…
                if (LoadedRules.CiteCount > 0)
                {
                    ApplyLoadedRules();
                    PerformTabLayout();
                }
            }

            return true;
        }

        /// <summary>
        /// "None" and "Default" cannot be deleted, and a blank name returns false without touching
        /// the folder. Writing null text for the name removes the stored set. If the deleted set
        /// was active, the control switches to "Default" and reloads, reapplies and relayouts.
        /// </summary>
        internal bool DeleteRuleSet(string name)
        {
            if (SettingsFolder == null) 
                throw new InvalidOperationException(
                    $"Rulesets may only be deleted from {nameof(TabControl)} if the SettingsFolder is not null.");

            if (name.Equals("None", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The 'None' rules may not be deleted.");
            if (name.Equals("Default", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The 'Default' rules may not be deleted.");

            if (string.IsNullOrWhiteSpace(name)) return false;
            SettingsFolder.SetText(name, null);

            if (CurrentRuleSetName.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                CurrentRuleSetName = "Default";
                UpdateLoadedRules();
                ApplyLoadedRules();
                PerformTabLayout();
            }

            return true;
        }

        /// <summary>
        /// Values are clipped to 0..10; for example, 12 becomes 10. A new value updates the height
        /// and the persisted setting. Panels pick up the new Rows the next time LayoutPanels runs,
        /// such as from SizeChangedHandler.
        /// </summary>
        public int RowCount
        {
            get
            {
                return _rows;
            }
            set
            {
                value = value.Clip(0, 10);

                if (_rows == value) return;

                _rows = value;
                Height = Layout.HeightOfControl(value);

                SettingsFile?.Set("RowCount", value);
            }
        }

        public Rules DefaultRules { get; }

        internal Rules LoadedRules { get; set; }

        /// <summary>
        /// Change is detected by reference, so assigning the same instance again does nothing even
        /// if its contents changed.
        /// </summary>
        public Composition Organisation
        {
            get
            {
                return _organisation;
            }
            set
            {
                if (ReferenceEquals(_organisation, value)) return;

                _organisation = value;

                // Invalidate:
                _organisationʺ = null;
                ApplyLoadedRules();
                PerformTabLayout();
            }
        }

        /// <summary>
        /// Without a settings folder the default rules are used, or Rules.Empty when there are
        /// none. Otherwise the rules of the currently named set are used.
        /// </summary>
        internal void UpdateLoadedRules()
        {
            if (SettingsFolder == null)
            {
                LoadedRules = DefaultRules ?? Rules.Empty;
            }
            else
            {
                LoadedRules = CurrentRuleSet.Rules;
            }
        }

        /// <summary>
        /// A null organisation is replaced by an empty Composition, so _organisationʺ is non-null
        /// after this runs.
        /// </summary>
        internal void ApplyLoadedRules()
        {
            _organisationʺ = _organisation ?? new Composition(Array.Empty<CompositionChapter>());

            // The callback resolves rule sets cited by name: a blank name gives Rules.Empty,
            // "Default" gives DefaultRules, and other names are loaded from the settings folder
            // when there is one.
            _organisationʺ = _organisationʺ.Apply(LoadedRules, name =>
            {
                if (string.IsNullOrWhiteSpace(name)) return Rules.Empty;

                if (string.Equals(name, "Default", StringComparison.OrdinalIgnoreCase))
                    return DefaultRules ?? Rules.Empty;

                if (SettingsFolder == null) return Rules.Empty;

                var ruleset = NamedRules.Load(SettingsFolder, name);
                return ruleset.Rules;
            });
        }

        /// <summary>
        /// Labels are cleared before the null check, so a missing ruled composition leaves the
        /// strip empty. Chapters without visible items get no tab.
        /// </summary>
        internal void PerformTabLayout()
        {
            AllTabs.Clear();

            var organisation = _organisationʺ;
            if (organisation == null) return;

            foreach (var chapter in organisation.Chapters)
            {
                if (!chapter.AnyVisibleItems) continue;
                AllTabs.AddTab(new TabLabel(chapter));
            }

            LayoutTabs();
            LayoutPanels();
            Invalidate();
        }

        TabLabels AllTabs { get; }
        TabLayout CurrentTabs { get; }

        public bool TabPreview { get; set; }

        /// <summary>
        /// The setter clamps between a minimum and a maximum. Both are ItemGap while all tabs fit.
        /// With width 500, total tab width 800 and ItemGap taken as 4, values are clamped to
        /// -304..4, so the last tab can scroll to end just inside the right edge.
        /// </summary>
        float TabOffset
        {
            get
            {
                return _tabOffset;
            }
            set
            {
                int width = Width;

                float totalWidth = AllTabs.TotalWidth;

                float minimumOffset = Layout.ItemGap; 
                float maximumOffset = Layout.ItemGap;
                
                if (totalWidth > (width - Layout.ItemGap))
                {
                    minimumOffset = width - totalWidth - Layout.ItemGap;
                }

                value = value.Clip(minimumOffset, maximumOffset);

                if (_tabOffset.Equals(value)) return;

                _tabOffset = value;
            }
        }

        // MOUSING:

        void MouseDownHandler(object sender, MouseEventArgs e)
        {
            _mode = Mode.None;
            _mouseDownAtStart = e.Location;
            _indicatedItem = null;

            if (PanelPortion.Contains(e.Location, 0f))
                MouseDownOnPanels(e);
            else if (TabPortion.Contains(e.Location, 0f))
                MouseDownOnTabs(e);
            else if (SizingPortion.Contains(e.Location, 0f))
                MouseDownOnSizing(e);
        }

        /// <summary>
        /// Builds the rule-set entries, a separator, then the icon palette entries, and shows the
        /// menu at the mouse.
        /// </summary>
        void ShowMenu(MouseEventArgs e)
        {
            var menu = new ContextMenu();

            AppendRuleMenu(menu);

            if (menu.Items.Count > 0)
                menu.Items.AddSeparator(0);

            AppendIconPaletteMenu(menu);

            menu.Show(this, e.Location);
        }

        /// <summary>
        /// The current set is read raw from settings with "None" as fallback, unlike
        /// CurrentRuleSetName. Custom entries are labelled without their extension but checked by
        /// exact, case-sensitive match on the full file string. "Edit…" is disabled while an editor
        /// is open.
        /// </summary>
        void AppendRuleMenu(ContextMenu menu)
        {
            if (SettingsFile == null)
            {
                menu.Items.AddLabel("No layout rules.");
                return;
            }

            var _current = SettingsFile.Get("CurrentRuleSet", "None");

            menu.AddItem(Cmd.CreateCheck(
                "(None)",
                "Apply the null-layout, reverting to alphabetic ordering.",
                _current.Equals("None", StringComparison.OrdinalIgnoreCase),
                (_, __) => SelectRuleSet("None"))
                );

            menu.AddItem(Cmd.CreateCheck(
                "(Default)",
                "Apply the default layout, as specified by the developer.",
                _current.Equals("Default", StringComparison.OrdinalIgnoreCase),
                (_, __) => SelectRuleSet("Default"))
                );

            var ruleSetFile = SettingsFolder.FileNames("*.rules").ToArrayUnsafe();

            if (!ruleSetFile.IsNullOrEmpty())
            {
                foreach (var file in ruleSetFile)
                {
                    var name = Path.GetFileNameWithoutExtension(file);

                    menu.AddItem(Cmd.CreateCheck(
                        name,
                        $"Apply the '{name}' layout, as specified by the user.",
                        _current.Equals(file, StringComparison.Ordinal), // Things are case sensitive.
                        (_, __) => SelectRuleSet(file))
                        );
                }
            }

            menu.AddSeparator();

            menu.AddItem(Cmd.Create(
                "Edit…",
                "Edit the layout rules.",
                (_, __) => ShowRuleEditor())
                ).Enabled = _rulesEditor == null;
        }

        /// <summary>
        /// Only one editor can be open at a time; its Closed handler clears the field so the editor
        /// can be opened again.
        /// </summary>
        void ShowRuleEditor()
        {
            if (_rulesEditor != null) return;

            _rulesEditor = new RulesEditor(this);
            _rulesEditor.Closed += (sender, e) => _rulesEditor = null;
            _rulesEditor.Owner = ParentWindow;
            _rulesEditor.Show();
        }

        /// <summary>
        /// Each entry sets the global IconPalette.Fallback and invalidates the editor's tab control
        /// and canvas, so already drawn icons repaint with the new colours.
        /// </summary>
        void AppendIconPaletteMenu(ContextMenu menu)
        {
            menu.AddItem(Cmd.Create(
                "Grasshopper Style",
                "Use Grasshopper-style colours for icons.",
                (_, __) =>
                {
                    IconPalette.Fallback = IconPalette.GrasshopperDefault; 
                    Editor.Instance?.Tabs.Invalidate(); 
                    Editor.Instance?.Canvas.Invalidate();
                }));

            menu.AddItem(Cmd.Create(
                "Rhino Style",
                "Use Rhino-style colours for icons.",
                (_, __) =>
                {
                    IconPalette.Fallback = IconPalette.RhinoDefault;
                    Editor.Instance?.Tabs.Invalidate();
                    Editor.Instance?.Canvas.Invalidate();
                }));
        }
        
        /// <summary>
        /// Any press on the strip closes the dropdown. A primary press activates the tab under the
        /// point and relayouts. Alternate or middle with EditorMainMenu.CKey opens the rules menu;
        /// without it, panning begins. Because MouseMoveTabPanning only continues while Alternate
        /// is held, a middle-button pan ends on the first move.
        /// </summary>
        void MouseDownOnTabs(MouseEventArgs e)
        {
            CloseDropdown();

            switch (e.Buttons)
            {
                case MouseButtons.Primary:

                    // Search all our tabs to see if we've clicked one…

                    if (AllTabs.Activate(e.Location))
                    {
                        e.Handled = true;

                        LayoutTabs();
                        LayoutPanels();
                        Invalidate();
                    }

                    break;

                case MouseButtons.Alternate:
                case MouseButtons.Middle:
                    
                    if (e.Modifiers == EditorMainMenu.CKey)
                    {
                        ShowMenu(e);
                        return; // Don't set the Handled flag.
                    }

                    // Let User scroll through tab list
                    e.Handled = true;
                    _mode = Mode.TabBeginPan;
                    _offsetAtStart = TabOffset;

                    break;
            }
        }

        /// <summary>
        /// A primary press on an item closes the dropdown and arms ItemBeginDrag, which leads to a
        /// drag on move or a click on release. A primary press on a panel bar toggles the dropdown.
        /// Alternate or middle presses close the dropdown.
        /// </summary>
        void MouseDownOnPanels(MouseEventArgs e)
        {
            switch (e.Buttons)
            {
                case MouseButtons.Primary:

                    // Search all our panels and items to see if we've clicked one…

                    var thingUnderPoint = ObjectUnderPoint(e.Location);

                    if (thingUnderPoint is TabItem tabItem)
                    {
                        CloseDropdown();
                        _indicatedItem = tabItem;
                        _mode = Mode.ItemBeginDrag;
                        e.Handled = true;
                    }
                    else if (thingUnderPoint is TabPanel tabPanel)
                    {
                        if (_dropdown == null)
                        {
                            OpenDropdown(tabPanel);
                        }
                        else
                        {
                            CloseDropdown();
                        }
                    }

                    break;

                case MouseButtons.Alternate:
                case MouseButtons.Middle:

                    CloseDropdown();
                    e.Handled = true;

                    break;
            }
        }

        /// <summary>
        /// Reopening the panel that is already shown does nothing. Otherwise the old dropdown is
        /// closed first. The dropdown's offset from the parent window is stored, and the parent's
        /// move and resize events keep the dropdown at that offset.
        /// </summary>
        void OpenDropdown(TabPanel panel)
        {
            if (_dropdown?.Panel == panel) return;

            CloseDropdown();

            _dropdown = new TabPanelDropdown(this, panel);
            _dropdown.Closed += (a, b) => _dropdown = null;
            _dropdown.Show();

            if (ParentWindow is Window parent)
            {
                _dropDownOffset = parent.Location.SizeTo(_dropdown.Location);
                parent.LocationChanged += DropDownParentMoved;
                parent.SizeChanged += DropDownParentMoved;
            }
        }

        void DropDownParentMoved(object sender, EventArgs e)
        {
            AdjustDropdown();
        }

        /// <summary>
        /// Moves the dropdown to the parent location plus the captured offset. It does nothing
        /// without a parent window or when the dropdown is not a Window.
        /// </summary>
        void AdjustDropdown()
        {
            var parent = ParentWindow;
            if (parent == null) return;
            if ((_dropdown is not Window window)) return;
            _dropdown.Location = parent.Location + _dropDownOffset;
        }

        /// <summary>
        /// Exceptions from closing are swallowed and the field is cleared either way. Removing the
        /// parent handlers is harmless when they were never attached, since removing an absent
        /// event handler has no effect.
        /// </summary>
        void CloseDropdown()
        {
            try
            {
                (_dropdown as Window)?.Close();
            }
            catch { }

            _dropdown = null;

            if (ParentWindow is Window parent)
            {
                parent.LocationChanged -= DropDownParentMoved;
                parent.SizeChanged -= DropDownParentMoved;
            }
        }

        /// <summary>
        /// Only a primary press arms resizing; the dropdown is closed for any button.
        /// </summary>
        void MouseDownOnSizing(MouseEventArgs e)
        {
            CloseDropdown();

            if (e.Buttons == MouseButtons.Primary)
            {
                e.Handled = true;
                _mode = Mode.ControlBeginResize;
            }
        }

        /// <summary>
        /// Hover tracking and dropdown switching run only when idle with no button pressed. Every
        /// other mode routes to its own handler.
        /// </summary>
        void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (_mode == Mode.None && e.Buttons == MouseButtons.None)
            {
                MouseMoveTabFocusing(e);
                MouseMoveDropDownSwitch(e);
            }
            else if (_mode == Mode.TabBeginPan || _mode == Mode.TabPanning)
            {
                MouseMoveTabPanning(e);
            }
            else if (_mode == Mode.ItemBeginDrag)
            {
                MouseMoveItemBeginDrag(e);
            }
            else if (_mode == Mode.ItemDragging)
            {
                MouseMoveItemDragging(e);
            }
            else if (_mode == Mode.ControlBeginResize ||
                     _mode == Mode.ControlResizing)
            {
                MouseMoveControlResize(e);
            }
        }

        /// <summary>
        /// Passes the mouse point to AllTabs.LowerAndRaise and records the item under the mouse for
        /// highlighting, then redraws on every move.
        /// </summary>
        void MouseMoveTabFocusing(MouseEventArgs e)
        {
            AllTabs.LowerAndRaise(e.Location);

            var focused = ObjectUnderPoint(e.Location) as TabItem;
            
            if (focused != null)
            {
                _indicatedItem = focused;
            }
            else
            {
                _indicatedItem = null;
            }

            Invalidate();
        }

        /// <summary>
        /// While a dropdown is open, moving over another panel's bar closes it and opens that
        /// panel's dropdown instead. ObjectUnderPoint returns a TabPanel only for bar hits.
        /// </summary>
        void MouseMoveDropDownSwitch(MouseEventArgs e)
        {
            if (_dropdown is not TabPanelDropdown dropdown || dropdown == null) return;

            var focused = ObjectUnderPoint(e.Location);
            if (focused == null) return;
            if (focused is not TabPanel panel) return;

            if (dropdown.Panel != panel)
            {
                CloseDropdown();
                OpenDropdown(panel);
            }
        }

        /// <summary>
        /// The offset is the start offset plus the horizontal mouse travel. For example, a start of
        /// 4 with the press at x=100 and the mouse now at 60 gives -36, which the setter then
        /// clamps. Releasing Alternate ends panning.
        /// </summary>
        void MouseMoveTabPanning(MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Alternate)
            {
                _mode = Mode.TabPanning;

                TabOffset = _offsetAtStart + (e.Location.X - _mouseDownAtStart.X);

                LayoutTabs();

                Invalidate();
            }
            else
            {
                _mode = Mode.None;
            }
        }

        /// <summary>
        /// Runs on the first move after pressing an item. The mode is reset first, so a missing
        /// item, handler or data object simply cancels, and the release then reports no click. The
        /// drag image is offset by half its size so the cursor sits at its centre.
        /// </summary>
        void MouseMoveItemBeginDrag(MouseEventArgs e)
        {
            _mode = Mode.None; // We may propel ourselves into ItemDragging.
            if (_indicatedItem == null) return;

            var dragDropDataHandler = DragDropDataHandler;
            if (dragDropDataHandler == null) return;

            var dataObject = dragDropDataHandler(_indicatedItem.Content.Id);
            if (dataObject == null) return;

            // The drag-drop function handles everything from here:
            _mode = Mode.ItemDragging;
            _indicatedItem = null;
            Invalidate();

            if (dataObject.Image == null)
            {
                DoDragDrop(dataObject, DragEffects.Link);
            }
            else
            {
                var image = dataObject.Image;
                var offset = new PointF(image.Width / 2, image.Height / 2);
                DoDragDrop(dataObject, DragEffects.Link, image, offset);
            }
        }

        /// <summary>
        /// Called for moves in ItemDragging mode; it clears the indicated item so no item stays
        /// highlighted.
        /// </summary>
        void MouseMoveItemDragging(MouseEventArgs e)
        {
            _indicatedItem = null;
        }

        /// <summary>
        /// Chooses the row count 0..9 whose control height lies closest to the mouse Y. With
        /// heights of 20, 60 and 100 for 0, 1 and 2 rows and Y=85, the deltas are 65, 25 and 15, so
        /// RowCount becomes 2.
        /// </summary>
        void MouseMoveControlResize(MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary)
            {
                _mode = Mode.ControlResizing;

                var search = new Maths.MinimumSearch<int>();

                for (int i = 0; i < 10; i++)
                {
                    float y = Layout.HeightOfControl(i);
                    var delta = Math.Abs(y - e.Location.Y);
                    search.Consider(delta, i);
                }

                RowCount = search.Instance;
            }
            else
            {
                _mode = Mode.None;
            }
        }

        /// <summary>
        /// A click is reported only if the mode is still ItemBeginDrag, which means the item was
        /// pressed and released without a move starting a drag.
        /// </summary>
        void MouseUpHandler(object sender, MouseEventArgs e)
        {
            switch (_mode)
            {
                case Mode.TabBeginPan:
                    break;
                case Mode.ItemBeginDrag:
                    RespondToItemClick?.Invoke(_indicatedItem.Content.Id);
                    _indicatedItem = null;
                    break;
            }
            _mode = Mode.None;
        }

        /// <summary>
        /// Entering the control discards any mode or indication left over from outside.
        /// </summary>
        void MouseEnterHandler(object sender, MouseEventArgs e)
        {
            _mode = Mode.None;
            _indicatedItem = null;
        }

        /// <summary>
        /// Passes a point far outside the control to LowerAndRaise and clears the indicated item
        /// before redrawing.
        /// </summary>
        void MouseLeaveHandler(object sender, MouseEventArgs e)
        {
            _indicatedItem = null;
            AllTabs.LowerAndRaise(new PointF(-1000f, -1000f));

            Invalidate();
        }

        /// <summary>
        /// Tab labels get no tooltip. A panel tooltip is shown only while no dropdown is open.
        /// Items get the full item tooltip.
        /// </summary>
        void MouseHoverHandler(object sender, MouseHoverEventArgs e)
        {
            var subject = ObjectUnderPoint(e.ContentPoint);

            if (subject == null) return;
            if (subject is TabLabel) return;

            if (subject is TabGroup tabGroup)
            {
                Frame.Show(null, $"Group: {tabGroup.Count}", "Click here to pick one of the grouped tabs.", false, false);
                return;
            }

            if (subject is TabPanel tabPanel)
            {
                if (_dropdown == null)
                {
                    Frame.Show(null, $"Panel: {tabPanel.Section.Name}", "Click here to fold out panel.", false, false);
                }
                return;
            }

            if (subject is TabItem tabItem)
            {
                ShowItemTooltip(tabItem.Content);
                return;
            }
        }

        /// <summary>
        /// When the item's plug-in has no icon, a plain name-and-info tooltip is shown. Otherwise a
        /// 250×20 footer is drawn, with the plug-in icon in a square as tall as the area (inset 2)
        /// and the plug-in name as text to its right, trimmed with an ellipsis.
        /// </summary>
        internal static void ShowItemTooltip(CompositionItem item)
        {
            var icon = ObjectProxies.FindById(item.Id)?.Plugin?.Icon;
            var plugIn = ObjectProxies.FindById(item.Id)?.Plugin?.Nomen.Name;
            plugIn = $"Part of the {plugIn} plug-in.";

            if (icon == null)
            {
                Frame.Show(item.Icon, item.Nomen.Name, item.Nomen.Info, false, false);
                return;
            }

            Frame.Show(item.Icon, item.Nomen.Name, item.Nomen.Info, (context, rectangle) =>
            {
                var background = Content.DetailsBackground;
                var foreground = background.Contrast(0.3f);

                var iconArea = rectangle;
                iconArea.Width = iconArea.Height;

                var textArea = rectangle.AdjustSides(-iconArea.Width - 2, -2, 0, 0);

                var iconRectangle = iconArea.AdjustSides(-2);
                var iconContext = new IconContext(context, iconRectangle, background);
                icon?.Draw(iconContext);

                using var textBrush = new SolidBrush(foreground);
                context.Graphics.DrawText(SystemFonts.Label(), textBrush, textArea, plugIn,
                    FormattedTextWrapMode.None, FormattedTextAlignment.Left, FormattedTextTrimming.CharacterEllipsis);

            }, new Size(250, 20), false, false);
        }

        /// <summary>
        /// Each kind of object under the mouse adds its own entries: items go to the
        /// PopulateItemMenu callback, groups list their tabs, labels list sections and items, and
        /// panels list items.
        /// </summary>
        void PopulateMenuHandler(object sender, PopulateContextMenuEventArgs e)
        {
            var point = e.MouseEvent.Location;

            var thing = ObjectUnderPoint(point);

            if (thing is TabItem tabItem)
            {
                PopulateItemMenu?.Invoke(tabItem.Content.Id, e.Menu);
            }
            else if (thing is TabGroup group)
            {
                AppendGroupToMenu(group, e.Menu.Items);
            }
            else if (thing is TabLabel label)
            {
                AppendChapterToMenu(label.Chapter, e.Menu.Items);
            }
            else if (thing is TabPanel panel)
            {
                AppendSectionToMenu(panel.Section, e.Menu.Items);
            }
        }

        /// <summary>
        /// Adds one entry per grouped tab; picking an entry makes that tab active and relayouts.
        /// </summary>
        void AppendGroupToMenu(TabGroup group, MenuItemCollection items)
        {
            foreach (var tab in group.Tabs)
            {
                items.Add(Cmd.Create(tab.Chapter.Name, $"Activate the {tab.Chapter.Name} tab.", (_, __) =>
                {
                    AllTabs.ActiveTab = tab;
                    LayoutTabs();
                    LayoutPanels();
                    Invalidate();
                }));
            }
        }

        /// <summary>
        /// Each section becomes a submenu filled with that section's items.
        /// </summary>
        void AppendChapterToMenu(CompositionChapter chapter, MenuItemCollection items)
        {
            foreach (var section in chapter.Sections)
            {
                var item = new ButtonMenuItem(Cmd.Create(section.Name, null, null));
                AppendSectionToMenu(section, item.Items);
                items.Add(item);
            }
        }

        /// <summary>
        /// A separator is added before each slot whenever the collection already has entries, so
        /// slots stay visually apart even after earlier sections.
        /// </summary>
        void AppendSectionToMenu(CompositionSection section, MenuItemCollection items)
        {
            foreach (var slot in section.Slots)
            {
                if (items.Count > 0) items.AddSeparator(0);
                AppendSlotToMenu(slot, items);
            }
        }

        /// <summary>
        /// Entries have no action; each shows the item's name, info and icon rendered at 48×48.
        /// </summary>
        void AppendSlotToMenu(CompositionSlot slot, MenuItemCollection items)
        {
            foreach (var item in slot.Items)
            {
                var entry = new ButtonMenuItem(Cmd.Create(item.Nomen.Name, item.Nomen.Info, null))
                {
                    Image = item.Icon.DrawToBitmap(new Size(48, 48), 0, SystemColors.Control)
                };
                items.Add(entry);
            }
        }

        /// <summary>
        /// Host callbacks keyed by item Guid. A null PopulateItemMenu or RespondToItemClick is
        /// skipped, and a null DragDropDataHandler prevents dragging.
        /// </summary>
        public Action<Guid, ContextMenu> PopulateItemMenu { get; set; }
        public Action<Guid> RespondToItemClick { get; set; }
        public Func<Guid, DataObject> DragDropDataHandler { get; set; }

        RectangleF TabPortion => new RectangleF(0, 0, Width, Layout.TabHeight);

        /// <summary>
        /// With height H, tab height T, gap G and sizing bar S, the panel region spans from T+G
        /// down to H−S.
        /// </summary>
        RectangleF PanelPortion => new RectangleF(0,
            Layout.TabHeight + Layout.ItemGap,
            Width,
            Height - Layout.SizingBar - (Layout.TabHeight + Layout.ItemGap));

        RectangleF SizingPortion => new RectangleF(0, Height - Layout.SizingBar, Width, Layout.SizingBar);

        /// <summary>
        /// In the tab strip, visible labels are tested before non-empty groups, so a label wins
        /// where they overlap. Below the strip, a hit on a panel's bar returns the panel, and
        /// otherwise the item at the point is returned. Points above 0 or below Height return null.
        /// </summary>
        object ObjectUnderPoint(PointF point)
        {
            if (point.Y >= 0 && point.Y <= Layout.TabHeight)
            {
                foreach (var tab in CurrentTabs.Labels)
                    if (tab.Visible)
                        if (tab.Bounds.Contains(point, 0f))
                            return tab;

                foreach (var group in CurrentTabs.Groups)
                    if (group.Count > 0)
                        if (group.Bounds.Contains(point, 0f))
                            return group;

                return null;
            }
            else if (point.Y > Layout.TabHeight && point.Y <= Height)
            {
                foreach (var cpanel in CurrentPanels.LeftToRight)
                {
                    if (cpanel.Bounds.Contains(point, 0f))
                    {
                        if (cpanel.BarBounds.Contains(point, 0f))
                        {
                            return cpanel;
                        }
                        var item = cpanel.ItemAt(point);
                        if (item != null) return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The steps must run in this order. Stacking sets the bounds that the hide steps test, and
        /// each hide step narrows the boundary by 40 pixels for its group. The active tab is then
        /// pinned inside what remains, and finally the ordered layout is built.
        /// </summary>
        void LayoutTabs()
        {
            if (AllTabs.IsEmpty) return;

            // Ensure we can safely modify the panel collections here:
            lock (_layoutLock)
            {
                RectangleF boundary = new RectangleF(0, 0, Width - 1, Height);

                ClearTabLayout();

                StackTabsBasedOnOffset();

                HideTabsToTheLeft(ref boundary);

                HideTabsToTheRight(ref boundary);

                LimitActiveTabToBoundary(boundary);

                PopulateTabLayout();
            }
        }

        /// <summary>
        /// Empties all four groups and marks every tab visible. EnsureActive keeps an active tab
        /// available for the later steps.
        /// </summary>
        void ClearTabLayout()
        {
            CurrentTabs.Clear();

            _groupB.Clear();
            _groupC.Clear();
            _groupA.Clear();
            _groupD.Clear();

            foreach (var tab in AllTabs.LeftToRight)
                tab.Visible = true;

            AllTabs.EnsureActive();
        }

        /// <summary>
        /// Places tabs edge to edge from the offset: with offset 4 and widths 50 and 70 the tabs
        /// span 4–54 and 54–124.
        /// </summary>
        void StackTabsBasedOnOffset()
        {
            var left = TabOffset;

            foreach (var tab in AllTabs.LeftToRight)
            {
                tab.Bounds = new RectangleF(new PointF(left, 0), tab.Size);
                left = tab.Bounds.Right;
            }
        }

        /// <summary>
        /// Walks from the left up to the active tab, moving into group A every tab that starts left
        /// of the boundary. The first hidden tab reserves 40 pixels on the left, so later tabs are
        /// tested against the narrowed boundary. The walk stops at the first tab that starts
        /// inside.
        /// </summary>
        void HideTabsToTheLeft(ref RectangleF boundary)
        {
            _groupA.Bounds = new RectangleF(
                boundary.Left,
                boundary.Top + Layout.TabOverlap,
                40f,
                Layout.GapHeight);

            foreach (var tab in AllTabs.LeftToRightUpToActive)
            {
                if (tab.Bounds.Left >= boundary.Left) break;

                if (_groupA.Count == 0)
                    boundary = boundary.AdjustSides(-40, 0, 0, 0);

                tab.Visible = false;
                _groupA.Add(tab);
            }
        }

        /// <summary>
        /// Mirror of the left case, walking from the right up to the active tab. Tabs ending past
        /// the boundary go into group D, and the first one reserves 40 pixels on the right.
        /// </summary>
        void HideTabsToTheRight(ref RectangleF boundary)
        {
            _groupD.Bounds = new RectangleF(
                boundary.Right - 40f,
                boundary.Top + Layout.TabOverlap,
                40f,
                Layout.GapHeight);

            foreach (var tab in AllTabs.RightToLeftUpToActive)
            {
                if (tab.Bounds.Right <= boundary.Right) break;

                if (_groupD.Count == 0)
                    boundary = boundary.AdjustSides(0, 0, -40, 0);

                tab.Visible = false;
                _groupD.Add(tab);
            }
        }

        /// <summary>
        /// An active tab that still crosses the boundary is pushed inside it; only one side is
        /// handled. Tabs it now covers on the far side are then moved into group B or C.
        /// </summary>
        void LimitActiveTabToBoundary(RectangleF boundary)
        {
            TabLabel activeTab = AllTabs.ActiveTab;

            if (activeTab == null)
                throw new InvalidOperationException(
                    "At this stage there should always be an active tab.");

            if (activeTab.Bounds.Left < boundary.Left)
            {
                activeTab.Bounds = activeTab.Bounds.Align(RectangleEdge.Left, boundary.Left);
                HideTabsToTheRightOfActive(activeTab);
            }
            else if (activeTab.Bounds.Right > boundary.Right)
            {
                activeTab.Bounds = activeTab.Bounds.Align(RectangleEdge.Right, boundary.Right);
                HideTabsToTheLeftOfActive(activeTab);
            }
        }

        /// <summary>
        /// After the active tab is pushed right, group C sits just after it. The first hidden tab
        /// moves the threshold 40 pixels further to make room for the group. The walk stops at a
        /// tab already hidden into group D or one that starts clear of the threshold.
        /// </summary>
        void HideTabsToTheRightOfActive(TabLabel active)
        {
            _groupC.Bounds = new RectangleF(
                 active.Bounds.Right,
                 active.Bounds.Top + Layout.TabOverlap,
                 40f,
                 Layout.GapHeight);

            float groupStart = active.Bounds.Right;

            foreach (var tab in AllTabs.ToTheRightOfActive)
            {
                if (tab.Visible == false) break;
                if (tab.Bounds.Left >= groupStart) break;

                if (_groupC.Count == 0)
                    groupStart += 40;

                tab.Visible = false;
                _groupC.Add(tab);
            }
        }

        /// <summary>
        /// Mirror for an active tab pushed left: group B sits just before it and the threshold
        /// moves 40 pixels left once the group is used.
        /// </summary>
        void HideTabsToTheLeftOfActive(TabLabel active)
        {
            _groupB.Bounds = new RectangleF(
                active.Bounds.Left - 40f,
                active.Bounds.Top + Layout.TabOverlap,
                40f,
                Layout.GapHeight);

            float groupStart = active.Bounds.Left;

            foreach (var tab in AllTabs.ToTheLeftOfActive)
            {
                if (tab.Visible == false) break;
                if (tab.Bounds.Right <= groupStart) break;

                if (_groupB.Count == 0)
                    groupStart -= 40;

                tab.Visible = false;
                _groupB.Add(tab);
            }
        }

        /// <summary>
        /// Produces the order A, tabs left of active, B, active, C, tabs right of active, D. Empty
        /// groups are still added; ObjectUnderPoint ignores them.
        /// </summary>
        void PopulateTabLayout()
        {
            _groupA.AnimateShrinkage();
            CurrentTabs.Add(_groupA);

            foreach (var tab in AllTabs.LeftToRight)
            {
                if (AllTabs.IsActive(tab))
                {
                    _groupB.AnimateShrinkage();
                    CurrentTabs.Add(_groupB);

                    CurrentTabs.Add(tab);

                    _groupC.AnimateShrinkage();
                    CurrentTabs.Add(_groupC);
                }
                else
                {
                    CurrentTabs.Add(tab);
                }
            }

            _groupD.AnimateShrinkage();
            CurrentTabs.Add(_groupD);
        }

        TabPanels CurrentPanels { get; }

        /// <summary>
        /// Panels are rebuilt for the active tab, shrunk to fit the width less one gap, then
        /// stacked starting just below the tab strip.
        /// </summary>
        void LayoutPanels()
        {
            if (AllTabs.IsEmpty) return;

            // Ensure we can safely modify the panel collections here:
            lock (_layoutLock)
            {
                CurrentPanels.Clear();

                CreateFullPanelLayout();

                // Now clamp, squeeze, and display as appropriate:
                CurrentPanels.ShrinkPanels(Width - Layout.ItemGap);
                CurrentPanels.StackPanels(new PointF(Layout.ItemGap, Layout.TabHeight + Layout.ItemGap));
            }
        }

        /// <summary>
        /// Adds one panel per section of the active tab that has visible items, each using the
        /// current row count.
        /// </summary>
        void CreateFullPanelLayout()
        {
            var active = AllTabs.ActiveTab;
           
            if (active == null) return;

            foreach (var section in active.Chapter.Sections)
            {
                if (!section.AnyVisibleItems) continue;

                var panel = new TabPanel(section)
                {
                    Rows = RowCount
                };
                panel.LayoutItems();
                CurrentPanels.AddPanel(panel);
            }
        }

        /// <summary>
        /// Builds a separate panel set for any tab without touching CurrentPanels; the tab preview
        /// overlay uses this.
        /// </summary>
        TabPanels CreateFullPanelLayout(TabLabel tab)
        {
            if (tab == null) return null;

            var chapter = tab.Chapter;
            var panels = new TabPanels();

            foreach (var section in chapter.Sections)
            {
                if (!section.AnyVisibleItems) continue;

                var panel = new TabPanel(section)
                {
                    Rows = RowCount
                };
                panel.LayoutItems();
                panels.AddPanel(panel);
            }

            return panels;
        }

        // RENDERING: 

        void DrawHandler(object sender, ControlDrawEventArgs e)
        {
            DrawBackground(e.Graphics.Control);

            lock (_layoutLock)
            {
                if (CurrentTabs.IsEmpty)
                {
                    LayoutTabs();
                    LayoutPanels();
                }

                if (CurrentTabs.IsEmpty) return;

                var activeTab = AllTabs.ActiveTab;

                if (activeTab != null)
                {
                    Context gfx = e.Graphics.ControlContext;

                    var tabBodyRectangle = PanelPortion.AdjustSides(0, Layout.ItemGap, 0, 0);
                    CurrentTabs.DrawActiveTabShape(gfx, activeTab, tabBodyRectangle);

                    CurrentTabs.DrawLabelsAndGroups(gfx);
                    CurrentPanels.DrawAll(gfx, _indicatedItem);

                    DrawTabPreviewOverlay(gfx);
                }
            }
        }

        /// <summary>
        /// Draws the shaded gap strip under the tabs with a line along its top, then a bottom line
        /// and dimples on the sizing bar.
        /// </summary>
        void DrawBackground(Eto.Drawing.Graphics e)
        {
            var gapRectangle = new RectangleF(0f, Layout.TabOverlap, Width, Layout.GapHeight);
            e.DrawInsideShadow(gapRectangle, 8, 0.08f);

            e.DrawLine(SystemColors.ControlText, gapRectangle.TopLeft, gapRectangle.TopRight);

            var w = SizingPortion.AdjustSides(0, 0, 0, -1);
            e.DrawLine(SystemColors.ControlText, w.BottomLeft, w.BottomRight);
            e.DrawBarDimples(w.Center, false);
        }

        /// <summary>
        /// Reveals a preview of the indicated tab's panels inside a growing circle centred on the
        /// mouse. Its radius is the animated amount times the distance to the control's furthest
        /// point, so the circle covers the whole control at amount 1. The panel area is cleared,
        /// the preview is drawn, then a 30% translucent veil is laid over it.
        /// </summary>
        void DrawTabPreviewOverlay(Context context)
        {
            if (TabPreview == false) return;

            var amount = context.Animate(AllTabs.IndicatedTabUx);

            if (amount <= 0.01f) return;

            var indicated = AllTabs.IndicatedTab;

            if (indicated == null) return;

            var metafile = new RectangleF(0, 0, Width, Height);
            var pinpoint = PointFromScreen(Mouse.Position);
            var foundish = metafile.FurthestPoint(pinpoint);
            var distance = pinpoint.Distance((PointF)foundish);
            var cir = new CircleF(pinpoint, amount * distance);

            var path = new GraphicsPath();
            path.AddCircle(cir);

            context.Graphics.SetClip(path);

            var rectangle = metafile.AdjustSides(-Layout.ItemGap + 1,
                -Layout.TabHeight - Layout.ItemGap + 1,
                -Layout.ItemGap + 1,
                -Layout.ItemGap + 1
                );

            context.Graphics.FillRectangle(SystemColors.Control, rectangle);

            TabPanels cpanels = CreateFullPanelLayout(indicated);
            cpanels.ShrinkPanels(Width - Layout.ItemGap);
            cpanels.StackPanels(new PointF(Layout.ItemGap, Layout.TabHeight + Layout.ItemGap));
            cpanels.DrawAll(context, null);

            context.Graphics.FillRectangle(SystemColors.Control.WithA(0.3f), rectangle);

            context.Graphics.ResetClip();
        }

        /// <summary>
        /// Stores the name as given, with no casing normalisation, then reloads, reapplies and
        /// relayouts. It is only reached from AppendRuleMenu, which adds these entries only when a
        /// settings file exists.
        /// </summary>
        void SelectRuleSet(string file)
        {
            SettingsFile.Set("CurrentRuleSet", file);
            UpdateLoadedRules();
            ApplyLoadedRules();
            PerformTabLayout();
        }
    }
}
