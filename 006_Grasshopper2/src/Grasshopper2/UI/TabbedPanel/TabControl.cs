/*
 * Shows the chapters of a Composition as a strip of tabs across the top, the active chapter's
 * sections as panels of items below it, and a sizing bar at the bottom that sets the row count.
 * The organisation passed in from outside is reshaped by a rule set (None, Default, or a custom
 * .rules file in an optional settings folder) into a derived organisation. PerformTabLayout builds
 * the tab list from that derived organisation, and LayoutTabs and LayoutPanels compute geometry
 * under a lock that drawing also holds. Mouse input runs through the _mode state machine: a press
 * picks a region and sets a "begin" state, the next move promotes it to panning, dragging or
 * resizing, and release resets it. A panel bar opens a dropdown window that follows the parent
 * window's moves, and markers highlight an item by activating its tab and, if needed, opening its
 * panel's dropdown.
 */
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace Grasshopper2.UI.TabbedPanel
{
  using Eto = global::Eto;

  /// <summary>Basic tabbed control.</summary>
  public sealed class TabControl : FlexControl
  {
    /// <summary>
    /// No settings folder, so nothing is persisted; two rows and no default rules.
    /// </summary>
    public TabControl() : this(null, 2, null) { }

    /// <summary>
    /// A null or blank name gives no settings folder, which also means no settings file, no custom
    /// rule sets and no persisted row count.
    /// </summary>
    public TabControl(string? name, int defaultRows, Rules? defaultRules)
    {
      SettingsFolder = SetupFolder(name);
      DefaultRules = defaultRules;
      // Must run after SettingsFolder and DefaultRules are assigned, because it uses them to
      // choose between the default rules and the stored current rule set.
      UpdateLoadedRules();

      // A stored row count wins over defaultRows; this path assigns the field directly, so unlike
      // the RowCount setter it does not clip or persist the value.
      _rows = SettingsFile?.Get("RowCount", defaultRows) ?? defaultRows;
      AllowPan = false;
      AllowZoom = false;
      AllTabs = new();
      CurrentTabs = new();
      CurrentPanels = new();

      // Application.Invoke runs the relayout and redraw on the UI thread, whichever thread raised
      // the name change.
      CurrentTabs.NameChanged += (_, __) => Eto.Forms.Application.Instance.Invoke(() =>
      {
        LayoutTabs();
        Invalidate();
      });

      CurrentPanels.NameChanged += (_, __) => Eto.Forms.Application.Instance.Invoke(() =>
      {
        Invalidate();
      });

      Draw += DrawHandler;
      Load += LoadHandler;
      MouseDown += MouseDownHandler;
      MouseMove += MouseMoveHandler;
      MouseUp += MouseUpHandler;
      MouseEnter += MouseEnterHandler;
      MouseLeave += MouseLeaveHandler;
      MouseDwell += MouseDwellHandler;
      KeyDown += KeyDownHandler;
      TextInput += TextInputHandler;
      LostFocus += (a, b) => CloseDropdown();
      PopulateContextMenu += PopulateMenuHandler;
      SizeChanged += SizeChangedHandler;

      // Assigning through the setter clips the offset against the current width and tab widths
      // instead of only storing zero.
      TabOffset = 0;

      // By default a dragged item carries its id followed by a space as text; callers can replace
      // this through DragDropDataHandler.
      DragDropDataHandler = DefaultDragFunctionality;

      Settings.PrimaryUiLang.Changed += (_, __) => this.InvalidateSafe();
      // Layout constants drive tab height, gaps and row height, so the control height and both
      // layouts are recomputed together.
      Layout.LayoutConstantsChanged += (_, __) => Eto.Forms.Application.Instance.Invoke(() =>
      {
        Height = Layout.HeightOfControl(RowCount);
        LayoutTabs();
        LayoutPanels();
        Invalidate();
      });
      Settings.ShowObscure.Changed += (_, __) => PerformTabLayout();
      SkinServer.CurrentChanged += (_, __) => this.InvalidateSafe();
    }

    /// <summary>
    /// Guards CurrentTabs and CurrentPanels; it is held by LayoutTabs, LayoutPanels and
    /// DrawHandler, so drawing never sees a half-built layout.
    /// </summary>
    private readonly object _layoutLock = new();
    private int _rows;
    /// <summary>
    /// The organisation exactly as supplied by the Organisation setter, before any rules are
    /// applied.
    /// </summary>
    private Composition? _organisation;
    /// <summary>
    /// The rule-applied organisation that tabs are built from; cleared when Organisation changes
    /// and rebuilt by ApplyLoadedRules.
    /// </summary>
    private Composition? _organisationʺ;

    /// <summary>
    /// Overflow groups, each 40 wide: A holds tabs cut off at the left edge, D those at the right
    /// edge, and B and C hold tabs left and right of the active tab that it covers after being
    /// pushed inside the boundary.
    /// </summary>
    private readonly TabGroup _groupA = new();
    private readonly TabGroup _groupB = new();
    private readonly TabGroup _groupC = new();
    private readonly TabGroup _groupD = new();
    private float _tabOffset;
    /// <summary>
    /// The Begin states are set on mouse down and promoted on the first qualifying mouse move;
    /// releasing the mouse returns to None.
    /// </summary>
    private enum Mode
    {
      None,
      TabBeginPan,
      TabPanning,
      ItemBeginDrag,
      ItemDragging,
      ControlBeginResize,
      ControlResizing,
    }
    private Mode _mode;
    /// <summary>
    /// Offset and mouse position at the press, so panning is computed from the total horizontal
    /// drag rather than per-move steps.
    /// </summary>
    private float _offsetAtStart;
    private Eto.Drawing.PointF _mouseDownAtStart;
    /// <summary>
    /// The item under the mouse, used for the hover highlight and as the item that a click or drag
    /// acts on.
    /// </summary>
    private TabItem? _indicatedItem;
    private RulesEditor? _rulesEditor;
    private TabPanelDropdown? _dropdown;
    /// <summary>
    /// The two anchors are the panel's bottom-left (2 pixels lower) and top-left in screen
    /// coordinates at opening time; the parent origin is stored so later parent moves can shift
    /// them by the same amount.
    /// </summary>
    private Eto.Drawing.Point _dropDownAnchorLo;
    private Eto.Drawing.Point _dropDownAnchorHi;
    private Eto.Drawing.Point _dropDownParentOrigin;
    /// <summary>
    /// Guid.Empty means no marker is shown.
    /// </summary>
    private Guid _markerId;

    /// <summary>
    /// Returns null for a null or blank name, which turns off every persisted feature of the
    /// control.
    /// </summary>
    static SettingsFolder? SetupFolder(string? name)
    {
      if (string.IsNullOrWhiteSpace(name)) return null;
      return new SettingsFolder(name!);
    }

    /// <summary>
    /// Builds the default drag payload: plain text containing the id and a trailing space.
    /// </summary>
    private Eto.Forms.DataObject DefaultDragFunctionality(Guid id)
    {
      return new Eto.Forms.DataObject { Text = id + " " };
    }

    /// <summary>
    /// The height is a function of the row count, so it is set once the control is loaded.
    /// </summary>
    private void LoadHandler(object? sender, EventArgs e) => Height = Layout.HeightOfControl(RowCount);

    /// <summary>
    /// Reassigning TabOffset re-clips it against the new width; for example, widening the control
    /// until all tabs fit pins the offset back to ItemGap.
    /// </summary>
    private void SizeChangedHandler(object? sender, EventArgs e)
    {
      //. Adjust tab offset - if needed - for resize.
      TabOffset = TabOffset;
      LayoutTabs();
      LayoutPanels();
      Invalidate();
    }

    public SettingsFolder? SettingsFolder { get; }


    /// <summary>
    /// Fetched from the folder on every access; null whenever there is no settings folder.
    /// </summary>
    public SettingsFile? SettingsFile => SettingsFolder?.GetSettings("Control");

    /// <summary>
    /// Returns "None" and "Default" in fixed casing whatever casing was stored, so callers can
    /// compare them exactly. A missing or blank stored value falls back to "Default" when default
    /// rules exist, otherwise to "None".
    /// </summary>
    internal string CurrentRuleSetName
    {
      get
      {
        var defaultLabel = DefaultRules == null ? "None" : "Default";
        if (SettingsFile == null) return defaultLabel;

        var set = SettingsFile.Get("CurrentRuleSet", defaultLabel);
        if (string.IsNullOrWhiteSpace(set)) return defaultLabel;

        if (string.Equals(set, "None", StringComparison.OrdinalIgnoreCase)) return "None";
        if (string.Equals(set, "Default", StringComparison.OrdinalIgnoreCase)) return "Default";
        return set;
      }
      // Without a settings file the assignment is dropped, so the getter keeps returning the
      // fallback label.
      set
      {
        if (SettingsFile == null) return;

        if (string.Equals(value, "None", StringComparison.OrdinalIgnoreCase)) value = "None";
        else if (string.Equals(value, "Default", StringComparison.OrdinalIgnoreCase)) value = "Default";

        SettingsFile.Set("CurrentRuleSet", value);
      }
    }

    /// <summary>
    /// "Default" with no or empty default rules is reported as the "None" set. When there is no
    /// settings folder the name can only be None or Default, so the branch that loads from the
    /// folder is reached only when a folder exists.
    /// </summary>
    internal NamedRules CurrentRuleSet
    {
      get
      {
        var name = CurrentRuleSetName;
        if (name.Equals("None", StringComparison.OrdinalIgnoreCase)) return new("None", null);
        if (name.Equals("Default", StringComparison.OrdinalIgnoreCase)) return DefaultOrNull();
        return NamedRules.Load(SettingsFolder!, name);

        NamedRules DefaultOrNull()
        {
          if (DefaultRules == null || DefaultRules.Count == 0) return new("None", null);
          return new("Default", DefaultRules);
        }
      }
    }

    /// <summary>
    /// Evaluated lazily: None first, Default only when it has rules, then one set loaded from disk
    /// per custom .rules file.
    /// </summary>
    internal IEnumerable<NamedRules> AllRuleSets
    {
      get
      {
        yield return new("None", null);
        if (DefaultRules != null && DefaultRules.Count > 0) yield return new("Default", DefaultRules);
        foreach (var name in CustomRuleSetNames) yield return NamedRules.Load(SettingsFolder!, name);
      }
    }

    /// <summary>
    /// Empty when there is no settings folder.
    /// </summary>
    internal IEnumerable<string> CustomRuleSetNames
    {
      get
      {
        if (SettingsFolder == null) yield break;
        var folder = SettingsFolder.FileNames("*.rules");
        foreach (var name in folder) yield return name;
      }
    }

    /// <summary>
    /// Stores the rule set's text in the folder under its name. Returns false for null; throws
    /// without a folder or for the predefined names. If the set is, or is made, current, its rules
    /// are loaded directly; otherwise the rules are reapplied only when the loaded rules cite other
    /// sets, since one of those may be the set just saved.
    /// </summary>
    internal bool AddRuleSet(NamedRules ruleset, bool makeActive)
    {
      if (ruleset == null) return false;
      if (SettingsFolder == null) throw new InvalidOperationException("Rulesets may only be added to TabControl if the SettingsFolder is not null.");

      if (ruleset.Predefined) throw new ArgumentException("Custom rulesets may not be named '" + ruleset.Name + "'.");

      SettingsFolder.SetText(ruleset.Name, ruleset.ToString());
      if (makeActive) CurrentRuleSetName = ruleset.Name;

      if (CurrentRuleSetName.Equals(ruleset.Name, StringComparison.OrdinalIgnoreCase))
      {
        LoadedRules = ruleset.Rules;
        ApplyLoadedRules();
        PerformTabLayout();
      }
      else if (LoadedRules.CiteCount > 0)
      {
        // If no rules are loaded, there is no need to re-organise anything.
        ApplyLoadedRules();
        PerformTabLayout();
      }

      return true;
    }

    /// <summary>
    /// Throws without a folder or for None and Default; returns false for a blank name. Writing
    /// null text under the name removes its content; if it was current, the control falls back to
    /// Default and relays out.
    /// </summary>
    internal bool DeleteRuleSet(string name)
    {
      if (SettingsFolder == null) throw new InvalidOperationException("Rulesets may only be deleted from TabControl if the SettingsFolder is not null.");


      if (name.Equals("None", StringComparison.OrdinalIgnoreCase)) throw new ArgumentException("The 'None' rules may not be deleted.");
      if (name.Equals("Default", StringComparison.OrdinalIgnoreCase)) throw new ArgumentException("The 'Default' rules may not be deleted.");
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
    /// Clipped to 0 through 10, so setting 14 stores 10; an unchanged value returns early without
    /// resizing or persisting.
    /// </summary>
    public int RowCount
    {
      get => _rows;
      set
      {
        value = value.Clip(0, 10);
        if (_rows == value) return;
        _rows = value;
        Height = Layout.HeightOfControl(value);
        SettingsFile?.Set("RowCount", value);
      }
    }


    /// <summary>Established when the component is constructed.</summary>
    public Rules? DefaultRules { get; }

    /// <summary>Reloaded by the user; can be null.</summary>
    internal Rules? LoadedRules { get; set; }

    /// <summary>The organisation as provided by the UI code.</summary>
    public Composition? Organisation
    {
      get => _organisation;
      set
      {
        if (_organisation == value) return;
        _organisation = value;
        _organisationʺ = null;
        ApplyLoadedRules();
        PerformTabLayout();
      }
    }


    /// <summary>
    /// Without a folder, the default rules are used, or Rules.Empty if there are none; with a
    /// folder, the current named set's rules are used, which for the None set is null.
    /// </summary>
    internal void UpdateLoadedRules()
    {
      if (SettingsFolder == null) LoadedRules = DefaultRules ?? Rules.Empty;
      else LoadedRules = CurrentRuleSet.Rules;
    }

    /// <summary>
    /// A null organisation becomes a new empty Composition before the rules are applied. The lambda
    /// resolves rule sets cited by name: blank gives empty rules, "Default" gives the default
    /// rules, and other names are loaded from the folder, or give empty rules when there is no
    /// folder.
    /// </summary>
    internal void ApplyLoadedRules()
    {
      _organisationʺ = _organisation ?? new ();
      _organisationʺ = _organisationʺ.Apply(LoadedRules!, name =>
      {
        if (string.IsNullOrWhiteSpace(name)) return Rules.Empty;

        if (string.Equals(name, "Default", StringComparison.OrdinalIgnoreCase)) return DefaultRules ?? Rules.Empty;

        if (SettingsFolder == null) return Rules.Empty;

        return NamedRules.Load(SettingsFolder, name).Rules;
      });
    }

    /// <summary>
    /// Rebuilds the tab list from chapters that have visible items. With no derived organisation
    /// the list is left empty and no relayout or redraw happens.
    /// </summary>
    internal void PerformTabLayout()
    {
      AllTabs.Clear();
      var org = _organisationʺ;
      if (org == null) return;
      foreach (var chap in org.Chapters) if (chap.AnyVisibleItems) AllTabs.AddTab(new TabLabel(chap));
      LayoutTabs();
      LayoutPanels();
      Invalidate();
    }

    // Main tabs and layout
    //-------------------------------
    private TabLabels AllTabs { get; }
    private TabLayout CurrentTabs { get; }

    /// <summary>Offset for all tabs.</summary>
    private float TabOffset
    {
      get => _tabOffset;
      set
      {
        var width = Width;
        var contentWidth = AllTabs.TotalWidth;
        float mx = Layout.ItemGap;
        var mi = Layout.ItemGap;
        if (contentWidth > (width - Layout.ItemGap)) mx = width - contentWidth - Layout.ItemGap;

        value = value.Clip(mx, mi);

        if (_tabOffset.Equals(value)) return;
        _tabOffset = value;
      }
    }





    /// <summary>
    /// Resets the mode and records the press point, then checks regions in order: panels, tabs,
    /// sizing bar. A press outside all three only resets state.
    /// </summary>
    private void MouseDownHandler(object? sender, Eto.Forms.MouseEventArgs e)
    {
      _mode = Mode.None;
      _mouseDownAtStart = e.Location;
      _indicatedItem = null;

      if (PanelPortion.Contains(e.Location, 0f)) MouseDownOnPanels(e);
      else if (TabPortion.Contains(e.Location, 0f)) MouseDownOnTabs(e);
      else if (SizingPortion.Contains(e.Location, 0f)) MouseDownOnSizing(e);
    }

    /// <summary>
    /// Context menu for tab labels and groups: preview options, then the rule set choices.
    /// </summary>
    private void ShowTabMenu(Eto.Forms.ISubmenu menu)
    {
      AppendPreviewMenu(menu);
      menu.Items.AddSeparator();
      AppendRuleMenu(menu);
    }

    private void AppendPreviewMenu(Eto.Forms.ISubmenu menu)
    {
      // Checked items show the setting's current value, and clicking one toggles it.
      menu.AddItem(Cmd.CreateCheck("Preview Contents", "Preview the tab contents on mouse hover.", Settings.TabPreview, (_, _) => Settings.TabPreview.Value = !(bool)Settings.TabPreview));
      menu.AddItem(Cmd.CreateCheck("Draw Shadows", "Draw drop shadows underneath the icons.", Settings.TabIconShadows, (_, _) =>
      {
        Settings.TabIconShadows.Value = !(bool)Settings.TabIconShadows;
        Invalidate();
      }));
    }


    /// <summary>
    /// Reads the raw stored name with "None" as its fallback, which can differ from
    /// CurrentRuleSetName's fallback. Custom entries are labelled without their extension but
    /// checked by an exact, case-sensitive comparison of the stored name with the file name, which
    /// is also what ApplyRuleSet stores.
    /// </summary>
    private void AppendRuleMenu(Eto.Forms.ISubmenu menu)
    {
      if (SettingsFile == null)
      {
        menu.Items.AddLabel("No layout rules.");
        return;
      }

      var curr = SettingsFile.Get("CurrentRuleSet", "None");

      menu.AddItem(Cmd.CreateCheck("(None)", "Apply the null-layout, reverting to alphabetic ordering.", curr.Equals("None", StringComparison.OrdinalIgnoreCase), (_, _) => ApplyRuleSet("None")));
      menu.AddItem(Cmd.CreateCheck("(Default)", "Apply the default layout, as specified by the developer.", curr.Equals("Default", StringComparison.OrdinalIgnoreCase), (_, _) => ApplyRuleSet("Default")));

      var files = SettingsFolder!.FileNames("*.rules").ToArrayUnsafe();
      if (!files.IsNullOrEmpty()) foreach (var file in files)
        {
          var name = Path.GetFileNameWithoutExtension(file);
          menu.AddItem(Cmd.CreateCheck(name, "Apply the '" + name + "' layout, as specified by the user.", curr.Equals(file, StringComparison.Ordinal), (_, _) => ApplyRuleSet(file)));
        }

      menu.AddSeparator();

      // Edit is disabled while a rules editor is open, since only one is allowed.
      menu.AddItem(Cmd.Create("Edit…", "Edit the layout rules.", (_, _) =>
      {
        ShowRuleEditor();
      })).Enabled = _rulesEditor is null;

    }

    /// <summary>
    /// Only one editor at a time; its Closed handler clears the field, which enables the menu entry
    /// again.
    /// </summary>
    private void ShowRuleEditor()
    {
      if (_rulesEditor != null) return;
      _rulesEditor = new(this);
      _rulesEditor.Closed += (sender, e) => _rulesEditor = null;
      _rulesEditor.Owner = ParentWindow;
      _rulesEditor.Show();
    }

    /// <summary>
    /// A primary click relays out only when Activate reports that a tab was hit. Alternate and
    /// middle presses arm a pan, but MouseMoveTabPanning continues only while the alternate button
    /// is held, so a middle-button drag ends on its first move.
    /// </summary>
    private void MouseDownOnTabs(Eto.Forms.MouseEventArgs e)
    {
      CloseDropdown();

      switch (e.Buttons)
      {
        case Eto.Forms.MouseButtons.Primary:
          if (AllTabs.Activate(e.Location))
          {
            e.Handled = true;
            LayoutTabs();
            LayoutPanels();
            Invalidate();
          }
          break;
        case Eto.Forms.MouseButtons.Alternate:
        case Eto.Forms.MouseButtons.Middle:
          e.Handled = true;
          _mode = Mode.TabBeginPan;
          _offsetAtStart = TabOffset;
          break;
        default: break;
      }
    }

    /// <summary>
    /// A primary press on an item arms a drag or click; a primary press on a panel bar toggles the
    /// dropdown. Other buttons only close the dropdown.
    /// </summary>
    private void MouseDownOnPanels(Eto.Forms.MouseEventArgs e)
    {
      switch (e.Buttons)
      {
        case Eto.Forms.MouseButtons.Primary:
          var element = ObjectUnderPoint(e.Location);
          if (element is TabItem item)
          {
            CloseDropdown();
            _indicatedItem = item;
            _mode = Mode.ItemBeginDrag;
            e.Handled = true;
          }
          else if (element is TabPanel panel)
          {
            if (_dropdown is null) OpenDropdown(panel);
            else CloseDropdown();
          }
          break;
        case Eto.Forms.MouseButtons.Alternate:
        case Eto.Forms.MouseButtons.Middle:
          CloseDropdown();
          e.Handled = true;
          break;
        default: break;
      }
    }

    /// <summary>
    /// Reopening the panel already shown does nothing. The parent's move and resize events are
    /// subscribed here and unsubscribed in CloseDropdown.
    /// </summary>
    private void OpenDropdown(TabPanel panel)
    {
      if (_dropdown?.Panel == panel) return;
      CloseDropdown();
      _dropdown = new(this, panel);
      _dropdown.Closed += (a, b) => _dropdown = null;
      _dropdown.Show();

      var parent = ParentWindow;
      if (parent != null)
      {
        _dropDownAnchorLo = PointToScreen(panel.Bounds.BottomLeft).ToPoint().Move(0, 2);
        _dropDownAnchorHi = PointToScreen(panel.Bounds.TopLeft).ToPoint();
        _dropDownParentOrigin = parent.Location;
        parent.LocationChanged += DropDownParentMoved;
        parent.SizeChanged += DropDownParentMoved;
      }
    }

    private void DropDownParentMoved(object? sender, EventArgs e) => AdjustDropdown();

    /// <summary>
    /// Shifts both stored anchors by how far the parent moved since opening; for example, a parent
    /// moved from (100,100) to (130,90) shifts both by (30,-10).
    /// </summary>
    private void AdjustDropdown()
    {
      var parent = ParentWindow;
      var dropdown = _dropdown;
      if (parent is null || dropdown is null) return;

      var loc = parent.Location - _dropDownParentOrigin;
      dropdown.SuggestLocation(_dropDownAnchorLo + loc, _dropDownAnchorHi + loc);
    }

    private void DropdownClosedHandler(object? a, EventArgs b) => _dropdown = null;

    /// <summary>
    /// Exceptions from Close are swallowed so the field and the parent subscriptions are reset
    /// regardless.
    /// </summary>
    private void CloseDropdown()
    {
      if (_dropdown != null)
      {
        try { _dropdown?.Close(); }
        catch { }
        _dropdown = null;

        var parent = ParentWindow;
        if (parent != null)
        {
          parent.LocationChanged -= DropDownParentMoved;
          parent.SizeChanged -= DropDownParentMoved;
        }
      }
    }




    /// <summary>
    /// Only the primary button arms a resize; any press here closes the dropdown.
    /// </summary>
    private void MouseDownOnSizing(Eto.Forms.MouseEventArgs e)
    {
      CloseDropdown();
      if (e.Buttons == Eto.Forms.MouseButtons.Primary)
      {
        e.Handled = true;
        _mode = Mode.ControlBeginResize;
      }
    }


    // Mouse move
    //--------------
    private void MouseMoveHandler(object? sender, Eto.Forms.MouseEventArgs e)
    {
      if (_mode == Mode.None && e.Buttons == Eto.Forms.MouseButtons.None)
      {
        MouseMoveTabFocusing(e);
        MouseMoveDropDownSwitch(e);
      }
      else if (_mode == Mode.TabBeginPan || _mode == Mode.TabPanning) MouseMoveTabPanning(e);
      else if (_mode == Mode.ItemBeginDrag) MouseMoveItemBeginDrag(e);
      else if (_mode == Mode.ItemDragging) MouseMoveItemDragging(e);
      else if (_mode == Mode.ControlBeginResize || _mode == Mode.ControlResizing) MouseMoveControlResize(e);
    }

    /// <summary>
    /// Passes the point to the tab list for its hover state, tracks the hovered item, and redraws
    /// on every move.
    /// </summary>
    private void MouseMoveTabFocusing(Eto.Forms.MouseEventArgs e)
    {
      AllTabs.LowerAndRaise(e.Location);
      if (ObjectUnderPoint(e.Location) is TabItem item) _indicatedItem = item; else _indicatedItem = null;
      Invalidate();
    }

    /// <summary>
    /// While a dropdown is open, hovering another panel's bar moves the dropdown to that panel;
    /// moving over items or empty space leaves it in place.
    /// </summary>
    private void MouseMoveDropDownSwitch(Eto.Forms.MouseEventArgs e)
    {
      var dp = _dropdown;
      if (dp is null) return;
      var element = ObjectUnderPoint(e.Location);
      if (element is null) return;
      if (element is TabPanel panel)
      {
        if (dp.Panel != panel)
        {
          CloseDropdown();
          OpenDropdown(panel);
        }
      }
    }

    /// <summary>
    /// The offset is the start offset plus the horizontal drag, clipped by the setter; for example,
    /// start -100, pressed at x=300, now x=250 gives -150.
    /// </summary>
    private void MouseMoveTabPanning(Eto.Forms.MouseEventArgs e)
    {
      if (e.Buttons != Eto.Forms.MouseButtons.Alternate)
      {
        _mode = Mode.None;
        return;
      }

      _mode = Mode.TabPanning;
      TabOffset = _offsetAtStart + (e.Location.X - _mouseDownAtStart.X);
      LayoutTabs();
      Invalidate();
    }

    /// <summary>
    /// The mode is reset first, so any early return leaves the control idle. A null handler or a
    /// null payload cancels the drag. When the payload has an image, the drag image is centred on
    /// the cursor by anchoring it at half its width and height.
    /// </summary>
    private void MouseMoveItemBeginDrag(Eto.Forms.MouseEventArgs e)
    {
      _mode = Mode.None;

      if (_indicatedItem == null) return;

      var handler = DragDropDataHandler;
      if (handler is null) return;

      var data = handler(_indicatedItem.Content.Id);
      if (data is null) return;

      _mode = Mode.ItemDragging;
      _indicatedItem = null;
      Invalidate();

      if (data.Image is null)
      {
        DoDragDrop(data, Eto.Forms.DragEffects.All);
      }
      else
      {
        var image = data.Image;
        var anchor = new Eto.Drawing.PointF(image.Width / 2, image.Height / 2);
        DoDragDrop(data, Eto.Forms.DragEffects.All, image, anchor);
      }
    }

    private void MouseMoveItemDragging(Eto.Forms.MouseEventArgs e)
    {
      _indicatedItem = null;
    }

    /// <summary>
    /// Picks the row count from 0 to 9 whose control height is nearest the mouse Y; for example, if
    /// 2 and 3 rows give heights 80 and 110 and Y is 100, the distances are 20 and 10, so 3 rows
    /// win. A move without the primary button ends the resize.
    /// </summary>
    private void MouseMoveControlResize(Eto.Forms.MouseEventArgs e)
    {
      if (e.Buttons == Eto.Forms.MouseButtons.Primary)
      {
        _mode = Mode.ControlResizing;
        var ms = new Maths.MinimumSearch<int>();
        for (int i = 0; i < 10; i++)
        {
          var distance = Math.Abs(Layout.HeightOfControl(i) - e.Location.Y);
          ms.Consider(distance, i);
        }
        RowCount = ms.Instance;
        return;
      }

      _mode = Mode.None;
    }

    /// <summary>
    /// A press on an item that was released without moving counts as a click and reports the item's
    /// id. Every release returns the mode to None.
    /// </summary>
    private void MouseUpHandler(object? sender, Eto.Forms.MouseEventArgs e)
    {
      if (_mode == Mode.TabBeginPan)
      {
      }
      else if (_mode == Mode.ItemBeginDrag)
      {
        RespondToItemClick?.Invoke(_indicatedItem.Content.Id);
        _indicatedItem = null;
      }
      _mode = Mode.None;
    }

    private void MouseEnterHandler(object? sender, Eto.Forms.MouseEventArgs e)
    {
      // Entering with a button held keeps the current mode, so an operation started inside the
      // control can carry on.
      if (e.Buttons != Eto.Forms.MouseButtons.None) return;
      _mode = Mode.None;
      _indicatedItem = null;
    }

    private void MouseLeaveHandler(object? sender, Eto.Forms.MouseEventArgs e)
    {
      _indicatedItem = null;
      // A point far outside the control clears the tabs' hover state.
      AllTabs.LowerAndRaise(new(-1000, -1000));
      Invalidate();
    }

    /// <summary>
    /// Tab labels show no tooltip; panels show one only while no dropdown is open, so it does not
    /// cover the dropdown.
    /// </summary>
    private void MouseDwellHandler(object? sender, MouseDwellEventArgs e)
    {
      var element = ObjectUnderPoint(e.ContentPoint);

      if (element == null) return;
      if (element is TabLabel)
      {
        return;
      }

      if (element is TabGroup group)
      {
        Frame.Show(null, $"Group: {group.Count}", "Click here to pick one of the grouped tabs.");
        return;
      }

      if (element is TabPanel panel)
      {
        if (_dropdown is null) Frame.Show(null, "Panel: " + panel.Section.Name, "Click here to fold out panel.");
        return;
      }

      if (element is TabItem item) ShowItemTooltip(item.Content);
    }

    /// <summary>
    /// The item's id is looked up to find its plugin. Without a plugin icon, a plain tooltip is
    /// shown; otherwise a 250 by 20 footer draws the plugin icon in a square at the left and the
    /// plugin text beside it.
    /// </summary>
    static internal void ShowItemTooltip(CompositionItem item)
    {
      var icon = Framework.ObjectProxies.FindById(item.Id)?.Plugin?.Icon;
      var plugin = Framework.ObjectProxies.FindById(item.Id)?.Plugin?.Name;
      plugin = "Part of the " + plugin + " plugin.";

      if (icon is null)
      {
        Frame.Show(item.Icon, item.Nomen.Name, item.Nomen.Info);
        return;
      }

      Frame.Show(item.Icon, item.Nomen.Name, item.Nomen.Info, (context, rectangle) =>
      {
        var bg = Tooltip.Content.DetailsBackground;
        var fontColour = bg.Contrast();

        // The icon square is as wide as the footer is high; the text rectangle is what remains to
        // its right.
        var ir = rectangle;
        ir.Width = ir.Height;
        var tr = rectangle.AdjustSides(-ir.Width - 2, -2, 0, 0);

        var iconContext = new Icon.IconContext(context, ir.AdjustSides(-2), bg);
        icon?.Draw(iconContext);
        using var brush = new Eto.Drawing.SolidBrush(fontColour);
        context.Graphics.DrawText(OsFonts.Label(), brush, tr, plugin, Eto.Drawing.FormattedTextWrapMode.None, Eto.Drawing.FormattedTextAlignment.Left, Eto.Drawing.FormattedTextTrimming.CharacterEllipsis);
      }
      , new(250, 20));
    }

    /// <summary>
    /// Items are handed to the external PopulateItemMenu callback with their id; tab labels and
    /// groups get the tab menu; anything else adds nothing.
    /// </summary>
    private void PopulateMenuHandler(object? sender, PopulateContextMenuEventArgs e)
    {
      var element = ObjectUnderPoint(e.MouseEvent!.Location);

      if (element is TabItem item) PopulateItemMenu?.Invoke(item.Content.Id, e.Menu);
      else if ((element is TabGroup || element is TabLabel)) ShowTabMenu(e.Menu);
    }

    /// <summary>
    /// Deletes the selection on the hosting editor's canvas and restarts the solution only when
    /// something was actually deleted.
    /// </summary>
    private void KeyDownHandler(object? sender, Eto.Forms.KeyEventArgs e)
    {
      if (e.Key == Eto.Forms.Keys.Delete || e.Key == Eto.Forms.Keys.Backspace)
      {
        if (ParentWindow is Editor ed)
        {
          if (ed.Canvas.Document.Methods.DeleteSelection() > 0) ed.Canvas.Document.Solution.Start(SolutionMode.Regular);
          e.Handled = true;
          return;
        }
      }
    }

    /// <summary>
    /// Typed text is forwarded to the canvas only when this control is the editor's own tab strip.
    /// </summary>
    private void TextInputHandler(object? sender, Eto.Forms.TextInputEventArgs e)
    {
      if (Editor.Instance?.Tabs != this) return;
      Editor.Instance.Canvas.HandleTextInput(e);
    }

    /// <summary>
    /// Callbacks supplied by the host; a null value disables the matching menu, click or drag
    /// behaviour.
    /// </summary>
    public Action<Guid, Eto.Forms.ContextMenu>? PopulateItemMenu { get; set; }

    public Action<Guid>? RespondToItemClick { get; set; }

    public Func<Guid, Eto.Forms.DataObject?>? DragDropDataHandler { get; set; }


    // GENERAL
    //----------------
    #region General support


    private Eto.Drawing.RectangleF TabPortion => new(0, 0, Width, Layout.TabHeight);
    /// <summary>
    /// The band between the tab strip plus one gap and the sizing bar at the bottom.
    /// </summary>
    private Eto.Drawing.RectangleF PanelPortion
    {
      get
      {
        int a = Layout.TabHeight + Layout.ItemGap;
        int b = Height - Layout.SizingBar;
        return new(0, a, Width, b - a);
      }
    }
    private Eto.Drawing.RectangleF SizingPortion => new(0, Height - Layout.SizingBar, Width, Layout.SizingBar);

    /// <summary>
    /// In the tab strip, visible labels are checked before non-empty groups. Below it, a hit on a
    /// panel's bar returns the panel, otherwise the item under the point, if any. A Y of exactly
    /// TabHeight counts as tab strip.
    /// </summary>
    private object? ObjectUnderPoint(Eto.Drawing.PointF point)
    {
      if (point.Y >= 0 && point.Y <= Layout.TabHeight)
      {
        foreach (var item in CurrentTabs.Labels) if (item.Visible && item.Bounds.Contains(point, 0f)) return item;
        foreach (var item in CurrentTabs.Groups) if (item.Count > 0 && item.Bounds.Contains(point, 0f)) return item;
        return null;
      }

      if (point.Y > Layout.TabHeight && point.Y <= Height)
      {
        foreach (var panel in CurrentPanels.LeftToRight)
        {
          if (panel.Bounds.Contains(point, 0f))
          {
            if (panel.BarBounds.Contains(point, 0f)) return panel;
            var item = panel.ItemAt(point);
            if (item is not null) return item;
          }
        }
      }

      return null;
    }

    #endregion


    // TABS
    //--------

    #region TabLayout

    /// <summary>Lay out the active tabs.</summary>
    private void LayoutTabs()
    {
      if (AllTabs.IsEmpty) return;
      lock (_layoutLock)
      {
        Eto.Drawing.RectangleF boundary = new(0, 0, Width - 1, Height);
        ClearTabLayout();
        StackTabsBasedOnOffset();
        HideTabsToTheLeft(ref boundary);
        HideTabsToTheRight(ref boundary);
        LimitActiveTabToBoundary(boundary);
        PopulateTabLayout();
      }
    }

    /// <summary>
    /// Every tab becomes visible again and an active tab is ensured, which LimitActiveTabToBoundary
    /// requires.
    /// </summary>
    private void ClearTabLayout()
    {
      CurrentTabs.Clear();
      _groupB.Clear();
      _groupC.Clear();
      _groupA.Clear();
      _groupD.Clear();
      foreach (var tab in AllTabs.LeftToRight) tab.Visible = true;
      AllTabs.EnsureActive();
    }

    /// <summary>Stack the tabs from top to bottom, adhering to the offset.</summary>
    private void StackTabsBasedOnOffset()
    {
      // Tabs are placed end to end from the offset; for example, offset 4 and widths 60 and 80
      // give spans 4–64 and 64–144.
      float x = TabOffset;
      foreach (var tab in AllTabs.LeftToRight)
      {
        tab.Bounds = new(new(x, 0), tab.Size);
        x = tab.Bounds.Right;
      }
    }

    /// <summary>If there are tabs to the left, hide them.</summary>
    /// <remarks>This may change the boundary.</remarks>
    private void HideTabsToTheLeft(ref Eto.Drawing.RectangleF boundary)
    {
      // Walks from the leftmost tab toward the active one and stops at the first tab that starts
      // inside the boundary. The first hidden tab reserves 40 at the left for group A.
      _groupA.Bounds = new(boundary.Left, boundary.Top + Layout.TabOverlap, 40, Layout.GapHeight);

      foreach (var tab in AllTabs.LeftToRightUpToActive)
      {
        if (tab.Bounds.Left >= boundary.Left) return;
        if (_groupA.Count == 0) boundary = boundary.AdjustSides(-40, 0, 0, 0);

        tab.Visible = false;
        _groupA.Add(tab);
      }
    }

    /// <summary>If there are tabs to the right, hide them.</summary>
    /// <remarks>This may change the boundary.</remarks>
    private void HideTabsToTheRight(ref Eto.Drawing.RectangleF boundary)
    {
      // Mirror of the left side: walks from the rightmost tab and reserves 40 at the right for
      // group D.
      _groupD.Bounds = new(boundary.Right - 40, boundary.Top + Layout.TabOverlap, 40, Layout.GapHeight);

      foreach (var tab in AllTabs.RightToLeftUpToActive)
      {
        if (tab.Bounds.Right <= boundary.Right) return;
        if (_groupD.Count == 0) boundary = boundary.AdjustSides(0, 0, -40, 0);

        tab.Visible = false;
        _groupD.Add(tab);
      }
    }

    /// <summary>If required, limit the active tab's size to the boundary.</summary>
    private void LimitActiveTabToBoundary(Eto.Drawing.RectangleF boundary)
    {
      // If the active tab still crosses the narrowed boundary, it is slid flush to that edge and
      // the neighbours it now overlaps on the other side are hidden.
      var active = AllTabs.ActiveTab;
      if (active is null) throw new InvalidOperationException("At this stage there should always be an active tab.");

      if (active.Bounds.Left < boundary.Left)
      {
        active.Bounds = active.Bounds.Align(RectangleEdge.Left, boundary.Left);

        HideTabsToTheRightOfActive(active);
        return;
      }

      if (active.Bounds.Right > boundary.Right)
      {
        active.Bounds = active.Bounds.Align(RectangleEdge.Right, boundary.Right);

        HideTabsToTheLeftOfActive(active);
        return;
      }
    }

    /// <summary>
    /// Stops at a tab already hidden or at the first tab that starts at or beyond the threshold;
    /// the first hidden tab moves the threshold 40 further right to leave room for group C.
    /// </summary>
    private void HideTabsToTheRightOfActive(TabLabel active)
    {
      _groupC.Bounds = new(active.Bounds.Right, active.Bounds.Top + Layout.TabOverlap, 40, Layout.GapHeight);
      float right = active.Bounds.Right;
      foreach (var tab in AllTabs.ToTheRightOfActive)
      {
        if (!tab.Visible) return;
        if (tab.Bounds.Left >= right) return;
        if (_groupC.Count == 0) right += 40;
        tab.Visible = false;
        _groupC.Add(tab);
      }
    }

    /// <summary>
    /// Mirror of the right-of-active case, moving the threshold 40 left for group B.
    /// </summary>
    private void HideTabsToTheLeftOfActive(TabLabel active)
    {
      _groupB.Bounds = new(active.Bounds.Left - 40, active.Bounds.Top + Layout.TabOverlap, 40, Layout.GapHeight);
      float left = active.Bounds.Left;
      foreach (var tab in AllTabs.ToTheLeftOfActive)
      {
        if (!tab.Visible) return;
        if (tab.Bounds.Right <= left) return;
        if (_groupB.Count == 0) left -= 40;
        tab.Visible = false;
        _groupB.Add(tab);
      }
    }

    /// <summary>
    /// Draw order: A, then every tab, with B and C placed directly around the active one, then D.
    /// Groups are added even when empty; ObjectUnderPoint ignores empty groups and invisible
    /// labels.
    /// </summary>
    private void PopulateTabLayout()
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
    #endregion

    #region Panel layout

    private TabPanels CurrentPanels { get; }

    /// <summary>Lay out panels.</summary>
    private void LayoutPanels()
    {
      // Panels for the active chapter are shrunk to the width minus one gap and stacked starting
      // one gap right of and below the tab strip.
      if (AllTabs.IsEmpty) return;
      lock (_layoutLock)
      {
        CurrentPanels.Clear();
        CreateFullPanelLayout();
        CurrentPanels.ShrinkPanels(Width - Layout.ItemGap);
        CurrentPanels.StackPanels(new(Layout.ItemGap, Layout.TabHeight + Layout.ItemGap));
      }
    }

    /// <summary>
    /// Fills CurrentPanels with one panel per section of the active chapter that has visible items,
    /// each using the current row count.
    /// </summary>
    private void CreateFullPanelLayout()
    {
      var activeTab = AllTabs.ActiveTab;
      if (activeTab is null) return;

      foreach (var section in activeTab.Chapter.Sections)
      {
        if (section.AnyVisibleItems)
        {
          TabPanel p = new(section) { Rows = RowCount };
          p.LayoutItems();
          CurrentPanels.AddPanel(p);
        }
      }
    }

    /// <summary>
    /// Builds a separate panel set for any tab without touching CurrentPanels; used by the hover
    /// preview.
    /// </summary>
    private TabPanels? CreateFullPanelLayout(TabLabel? tab)
    {
      if (tab == null) return null;
      var chapter = tab.Chapter;

      var panels = new TabPanels();

      foreach (var section in chapter.Sections)
      {
        if (section.AnyVisibleItems)
        {
          TabPanel p = new(section) { Rows = RowCount };
          p.LayoutItems();
          panels.AddPanel(p);
        }
      }

      return panels;
    }

    #endregion

    /// <summary>
    /// Searches the organisation as supplied, before rules are applied; Organisation must be set.
    /// </summary>
    public bool CanDrawMarker(Guid itemId)
    {
      bool result = false;
      foreach (var chapter in Organisation!.Chapters) foreach (var section in chapter.Sections) foreach (var slot in section.Slots) foreach (var item in slot.Items) if (item.Id == itemId) { result = true; break; }
      return result;
    }

    /// <summary>
    /// Repeating the current id returns at once. The first chapter holding the item is activated
    /// and laid out, then the panel with the same section name is found. If the panel already shows
    /// the item, the dropdown closes and DrawPanelMarker draws the marker; otherwise the panel's
    /// dropdown opens and receives the marker.
    /// </summary>
    public void DrawMarker(Guid itemId)
    {
      if (_markerId == itemId) return;
      _markerId = itemId;

      foreach (var chapter in Organisation!.Chapters)
      {
        foreach (var section in chapter.Sections)
        {
          foreach (var slot in section.Slots)
          {
            foreach (var item in slot.Items)
            {
              if (item.Id == itemId)
              {
                AllTabs.Activate(chapter);
                LayoutTabs();
                LayoutPanels();
                this.InvalidateSafe();

                foreach (var panel in CurrentPanels.LeftToRight)
                {
                  if (string.Equals(panel.Section.Name, section.Name))
                  {
                    foreach (var p2 in panel.Items) if (p2.Content.Id == itemId)
                      {
                        CloseDropdown();
                        return;
                      }

                    OpenDropdown(panel);
                    if (_dropdown is not null && _dropdown?.Panel == panel)
                    {
                      if (_dropdown.Content is DropDownContent ddc) ddc.SetMarker(itemId);
                    }
                    return;
                  }
                }
              }
            }
          }
        }
      }

      // Reached when no panel took the marker; the id stored above is reset here.
      ClearMarker();
    }

    public void ClearMarker()
    {
      // Closes the dropdown only when a marker was set, since opening it may have been caused by
      // the marker.
      if (_markerId != Guid.Empty)
      {
        CloseDropdown();
        _markerId = Guid.Empty;
        this.InvalidateSafe();
      }
    }

    // DRAWING
    //--------------
    #region Drawing

    private void DrawHandler(object? sender, ControlDrawEventArgs e)
    {
      // The background is drawn outside the lock because it reads no layout state.
      DrawBackground(e.Graphics.Control);

      lock (_layoutLock)
      {
        // Lays out lazily on first paint. C# locks are re-entrant, so the layout calls can take
        // the lock again here.
        if (CurrentTabs.IsEmpty)
        {
          LayoutTabs();
          LayoutPanels();
        }
        if (CurrentTabs.IsEmpty) return;


        var activeTab = AllTabs.ActiveTab;
        if (activeTab != null)
        {
          var ctx = e.Graphics.ControlContext;
          var panel = PanelPortion.AdjustSides(0, Layout.ItemGap, 0, 0);

          CurrentTabs.DrawActiveTabShape(ctx, activeTab, panel);
          CurrentTabs.DrawLabelsAndGroups(ctx);

          CurrentPanels.DrawAll(ctx, _indicatedItem);
          DrawPanelMarker(ctx);
          DrawTabPreviewOverlay(ctx);
        }
      }
    }

    /// <summary>
    /// Item bounds are moved by their panel's origin before drawing, and the marker is limited to
    /// the control's full rectangle.
    /// </summary>
    void DrawPanelMarker(Context context)
    {
      if (_markerId == Guid.Empty) return;

      foreach (var panel in CurrentPanels.LeftToRight)
      {
        foreach (var item in panel.Items) if (item.Content.Id == _markerId)
          {
            Eto.Drawing.RectangleF bx = item.Bounds;
            bx = bx.Move(panel.Bounds.X, panel.Bounds.Y);
            context.Graphics.DrawMarker(OpenColor.Family.Pink, bx, new(0, 0, Width, Height));
          }
      }
    }

    void DrawBackground(Eto.Drawing.Graphics g)
    {
      g.Clear(OsColours.WindowBackground);

      // The strip where tabs overlap the panel area, given an inner shadow and a top line.
      var theBox = new Eto.Drawing.RectangleF(0, Layout.TabOverlap, Width, Layout.GapHeight);

      // Draw shadow line.
      g.DrawInsideShadow(theBox, ShadowEdge.Interior, ShadowSize.Narrow);
      g.DrawLine(Eto.Drawing.SystemColors.ControlText, theBox.TopLeft, theBox.TopRight);

      // Draw bottom border.
      var bottomBorder = SizingPortion.AdjustSides(0, 0, 0, -1);
      g.DrawLine(Eto.Drawing.SystemColors.ControlText, bottomBorder.BottomLeft, bottomBorder.BottomRight);

      // Draw dimples portion.
      g.DrawBarDimples(bottomBorder.Center, false);
    }


    /// <summary>
    /// Runs only with both preview and animations enabled. The circle is centred on the mouse, and
    /// its radius is the animation value times the distance to the furthest corner. For a 400 by
    /// 100 control with the mouse at (100,50), that distance is about 304, so at 0.5 the radius is
    /// about 152. The hovered tab's panels are drawn inside the circle, then covered with a 30%
    /// background wash.
    /// </summary>
    private void DrawTabPreviewOverlay(Context context)
    {
      if (!Settings.TabPreview || !Settings.Animations) return;

      var animationValue = context.Animate(AllTabs.IndicatedTabUx);
      if (animationValue <= 0.01f) return;

      var tab = AllTabs.IndicatedTab;
      if (tab == null) return;

      Eto.Drawing.RectangleF bx = new(0, 0, Width, Height);
      var mid = PointFromScreen(Eto.Forms.Mouse.Position);
      var furthest = bx.FurthestPoint(mid);

      var dist = Eto.Drawing.PointF.Distance(mid, furthest);
      var circle = new CircleF(mid, animationValue * dist);

      Eto.Drawing.GraphicsPath p = new();
      p.AddCircle(circle);
      context.Graphics.SetClip(p);

      var back = bx.AdjustSides(-Layout.ItemGap + 1, -Layout.TabHeight - Layout.ItemGap + 1, -Layout.ItemGap + 1, -Layout.ItemGap + 1);
      context.Graphics.FillRectangle(OsColours.WindowBackground, back);

      var prevLayout = CreateFullPanelLayout(tab)!;
      prevLayout.ShrinkPanels(Width - Layout.ItemGap);
      prevLayout.StackPanels(new(Layout.ItemGap, Layout.TabHeight + Layout.ItemGap));
      prevLayout.DrawAll(context, null);

      context.Graphics.FillRectangle(OsColours.WindowBackground.WithA(0.3f), back);
      context.Graphics.ResetClip();
    }

    /// <summary>
    /// Stores the name as given, then reloads, reapplies and relays out; it needs a settings file,
    /// which is the only case where the menu offers these entries.
    /// </summary>
    void ApplyRuleSet(string file)
    {
      SettingsFile!.Set("CurrentRuleSet", file);
      UpdateLoadedRules();
      ApplyLoadedRules();
      PerformTabLayout();
    }

  }


  #endregion
}
