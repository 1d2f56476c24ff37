/*
 * Shows a vertical strip of toggleable filter icons, the option model behind it, and a picker that
 * uses those filters to narrow a grid of content items. Clicking a selectable icon flips its entry
 * in an Options instance, which writes the new state to the settings file, then raises
 * SelectionChanged. Picker handles that event, and the same event from its CategoryList, by
 * collecting the selected names into sets and passing them to ContentGrid.UpdateVisibleItems. Each
 * option's starting selection is read from settings when it is added, and defaults to true. Static
 * factories wrap a Picker in a form, a floating form or a dialog.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;

namespace Grasshopper2.UI.ContentBrowser
{
  internal sealed class FilterList : FlexControl
  {
    const int FrameRadius = 3;
    const int FramePadding = 5;
    const int FrameSize = 28;
    const int IconSize = 24;

    /// <summary>
    /// Hit-test rectangles, one per option in the same order. They are only filled by Layout during
    /// drawing, so mouse handlers test against the last drawn layout.
    /// </summary>
    readonly Rectangle[] _frames;
    /// <summary>
    /// Hover outline strength per option. The handlers below give each one a value with +=, using 1
    /// while hovered and 0 otherwise.
    /// </summary>
    readonly Animation.Animated<float>[] _uxEdges;

    public FilterList(IOptions options)
    {
      AllowPan = false;
      AllowZoom = false;
      AllowDrop = false;

      BackgroundColor = OsColours.WindowBackground.MoveTo(SystemColors.ControlText, 0.2f);

      Options = options;

      _frames = new Rectangle[options.Count];
      _uxEdges = new Animation.Animated<float>[options.Count];
      // All outlines start finished at 0, so nothing is outlined before the first hover.
      _uxEdges.SetAll(Animation.Animators.Finished(0f, Animation.Duration.Fast, Animation.Motion.Linear));

      // A single column: 5 * 2 + 28 = 38 pixels, which is padding on both sides of one frame.
      IdealWidth = ComputeIdealWidth();
      Width = IdealWidth;

      Draw += DrawHandler;
      MouseDown += MouseDownHandler;
      MouseDwell += MouseDwellHandler;
      MouseMove += MouseMoveHandler;
      MouseLeave += MouseLeaveHandler;
    }

    public IOptions Options { get; }
    public int IdealWidth { get; }
    public event EventHandler SelectionChanged;
    /// <summary>
    /// Lazy iterator that reads Options again on every enumeration, so it always reflects the
    /// current selection.
    /// </summary>
    public System.Collections.Generic.IEnumerable<Option> SelectedFilters
    {
      get
      {
        for (var i = 0; i < Options.Count; i++)
        {
          (var filter, var selected) = Options[i];
          if (selected) { yield return filter; }
        }
      }
    }

    int ComputeIdealWidth()
    {
      var idealWidt = FramePadding * 2f + FrameSize;
      return (int)idealWidt;
    }

    /// <summary>
    /// Only the first frame containing the point shows a tooltip. Non-selectable filters get a
    /// fixed explanation instead of their info text, chosen by their current state.
    /// </summary>
    void MouseDwellHandler(object sender, MouseDwellEventArgs e)
    {
      for (var i = 0; i < _frames.Length; i++)
      {
        if (!_frames[i].Contains(e.ControlPoint)) { continue; }
        (var filter, var selected) = Options[i];
        if (filter.Selectable)
        {
          Tooltip.Frame.Show(filter.Icon, filter.Nomen.Name, filter.Nomen.Info);
          return;
        }
        if (selected)
        {
          Tooltip.Frame.Show(filter.Icon, filter.Nomen.Name, "This filter cannot be manually disabled");
          return;
        }
        Tooltip.Frame.Show(filter.Icon, filter.Nomen.Name, "This filter cannot be manually enabled");
        return;
      }
    }
    /// <summary>
    /// Clicks on non-selectable filters are ignored. Redraw and SelectionChanged happen only after
    /// a selectable filter is toggled.
    /// </summary>
    void MouseDownHandler(object sender, MouseEventArgs e)
    {
      for (var i = 0; i < _uxEdges.Length; i++)
      {
        if (!_frames[i].Contains(e.Location)) { continue; }
        (var filter, var selected) = Options[i];
        if (filter.Selectable)
        {
          if (selected) { Options.Deselect(filter.Nomen.Name); }
          else { Options.Select(filter.Nomen.Name); }
          Invalidate();
          SelectionChanged?.Invoke(this, EventArgs.Empty);
          return;
        }
      }
    }
    /// <summary>
    /// Non-selectable filters never receive a hover target, so they never get an outline. Every
    /// move triggers a redraw so the animations advance.
    /// </summary>
    void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      for (var i = 0; i < _uxEdges.Length; i++)
      {
        if (Options[i].Item1.Selectable) { _uxEdges[i] += _frames[i].Contains(e.Location) ? 1 : 0; }
      }
      Invalidate();
    }
    void MouseLeaveHandler(object sender, MouseEventArgs e)
    {
      // Leaving the control sends every outline back toward 0.
      for (var i = 0; i < _uxEdges.Length; i++) { _uxEdges[i] += 0; }
      Invalidate();
    }

    void Layout()
    {
      if (Options.Count == 0) { return; }
      // Centres the stack vertically using integer division. Example: 3 options with Height 200
      // give a stack of 3 * 28 + 2 * 5 = 94, so yMin = 100 - 47 = 53 and frames sit at y 53, 86
      // and 119. A stack taller than the control gives a negative start.
      var yMin = Height / 2 - (_frames.Length * FrameSize + (_frames.Length - 1) * FramePadding) / 2;
      for (var i = 0; i < _frames.Length; i++)
      {
        _frames[i] = new Rectangle(FramePadding, yMin, FrameSize, FrameSize);
        yMin += FrameSize + FramePadding;
      }
    }
    void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      // Layout runs on every draw so the frames follow the current Height before they are painted
      // and before the next hit test.
      Layout();

      DrawFilterFraming(e.Graphics.ControlContext);
      for (var i = 0; i < Options.Count; i++)
      {
        (var filter, var selected) = Options[i];
        var uxEdge = e.Graphics.ControlContext.Animate(_uxEdges[i]);
        DrawFilter(e.Graphics.ControlContext, filter, _frames[i], selected, uxEdge);
      }
    }
    /// <summary>
    /// Paints one shared rounded background under each run of consecutive selected frames. Setting
    /// i = j makes the outer loop resume after the run. Example: selections [T, T, F, T] merge
    /// frames 0 and 1, skip index 2, then draw frame 3 alone.
    /// </summary>
    void DrawFilterFraming(Context context)
    {
      for (var i = 0; i < _frames.Length; i++)
      {
        if (!Options[i].Item2) { continue; }

        var frame = _frames[i];
        for (var j = i + 1; j < _frames.Length; j++)
        {
          i = j;
          if (!Options[j].Item2) { break; }
          frame.Union(_frames[j]);
        }

        using (var path = frame.ToRoundedRectangle(FrameRadius))
        {
          context.Graphics.FillPath(OsColours.WindowBackground, path);
        }
      }
    }
    void DrawFilter(Context context, Option filter, RectangleF frame, bool selected, float uxEdge)
    {
      // Unselected icons use the strip background with a weak contrast line. Selected icons use
      // the window background with a stronger line.
      var fillColour = BackgroundColor;
      var lineColour = fillColour.Contrast(0.3f);
      if (selected)
      {
        fillColour = OsColours.WindowBackground;
        lineColour = fillColour.Contrast(0.6f);
      }

      // The 24 pixel icon is centred inside the 28 pixel frame, leaving a 2 pixel margin.
      var rect = RectangleF.FromCenter(frame.Center, new SizeF(IconSize, IconSize));
      var iconContext = new Icon.IconContext(context, rect, fillColour);
      filter.Icon?.Draw(iconContext);

      // The outline is drawn only while its hover animation is above zero. Its colour blends from
      // the fill toward the line colour by that amount.
      if (uxEdge > 0)
      {
        using (var path = frame.ToRoundedRectangle(FrameRadius))
        {
          context.Graphics.DrawPath(fillColour.MoveTo(lineColour, uxEdge, true), path);
        }
      }
    }
  }
  /// <summary>
  /// A filter or category entry. A name is required, the icon may be null, and entries are
  /// selectable unless told otherwise.
  /// </summary>
  public sealed class Option
  {
    public Option(Nomen nomen, Icon.IIcon icon = null, bool selectable = true)
    {
      Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
      Icon = icon;
      Selectable = selectable;
    }

    public Nomen Nomen { get; }
    public Icon.IIcon Icon { get; }
    public bool Selectable { get; }
  }
  /// <summary>
  /// Keeps _options and _selected as parallel lists sharing indices. With a null settings file,
  /// selection lives only in memory.
  /// </summary>
  public sealed class Options : IOptions, System.Collections.Generic.IEnumerable<Option>
  {
    readonly SettingsFile _settings;
    readonly string _prefix;
    readonly System.Collections.Generic.List<Option> _options = new System.Collections.Generic.List<Option>();
    readonly System.Collections.Generic.List<bool> _selected = new System.Collections.Generic.List<bool>();

    public Options(SettingsFile settings, string settingsPrefix)
    {
      _settings = settings;
      _prefix = settingsPrefix ?? string.Empty;
    }

    public void Add(string name, string info, Icon.IIcon icon, bool selectable)
    {
      Add(new Nomen(name, info), icon, selectable);
    }
    public void Add(Nomen nomen, Icon.IIcon icon, bool selectable)
    {
      Add(new Option(nomen, icon, selectable));
    }
    /// <summary>
    /// Rejects a name already present (invariant-culture comparison) with ArgumentException,
    /// checking the whole list each time. The initial selection comes from settings, or true
    /// without settings.
    /// </summary>
    public void Add(Option category)
    {
      foreach (var option in _options)
      {
        if (string.Equals(option.Nomen.Name, category.Nomen.Name, StringComparison.InvariantCulture))
        {
          throw new ArgumentException("All options must have unique names.");
        }
      }
      var selected = true;
      if (_settings != null) { selected = _settings.Get(SettingsKey(category), true); }
      _options.Add(category);
      _selected.Add(selected);
    }

    string SettingsKey(Option option) => SettingsKey(option.Nomen.Name);
    /// <summary>
    /// With a null prefix the key is just the name plus "_Selected", so two Options sharing one
    /// settings file and no prefix would read and write the same keys for equal names.
    /// </summary>
    string SettingsKey(string name) => _prefix + name + "_Selected";

    /// <summary>
    /// Returns array copies, so callers cannot change the lists through them.
    /// </summary>
    void IOptions.ToArrays(out Option[] options, out bool[] selected)
    {
      options = _options.ToArray();
      selected = _selected.ToArray();
    }
    /// <summary>
    /// Unknown names report false.
    /// </summary>
    bool IOptions.IsSelected(string name)
    {
      for (var i = 0; i < _options.Count; i++)
      {
        if (string.Equals(name, _options[i].Nomen.Name, StringComparison.InvariantCulture))
        {
          return _selected[i];
        }
      }
      return false;
    }
    /// <summary>
    /// Returns true only when the state actually changed, and writes to settings only then. Unknown
    /// names return false.
    /// </summary>
    bool IOptions.Select(string name)
    {
      for (var i = 0; i < _options.Count; i++)
      {
        if (string.Equals(name, _options[i].Nomen.Name, StringComparison.InvariantCulture))
        {
          if (_selected[i]) { return false; }
          _selected[i] = true;
          _settings?.Set(SettingsKey(name), true);
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Mirrors Select: true and a settings write only when a selected entry becomes deselected.
    /// </summary>
    bool IOptions.Deselect(string name)
    {
      for (var i = 0; i < _options.Count; i++)
      {
        if (string.Equals(name, _options[i].Nomen.Name, StringComparison.InvariantCulture))
        {
          if (_selected[i])
          {
            _selected[i] = false;
            _settings?.Set(SettingsKey(name), false);
            return true;
          }
          return false;
        }
      }
      return false;
    }
    int IOptions.Count => _options.Count;
    (Option, bool) IOptions.this[int index] => (_options[index], _selected[index]);

    public System.Collections.Generic.IEnumerator<Option> GetEnumerator() => _options.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _options.GetEnumerator();
  }
  /// <summary>
  /// Lays out categories, filters and a scrollable grid left to right. Only the grid expands to
  /// take extra width.
  /// </summary>
  public sealed class Picker : StackLayout
  {
    readonly CategoryList _categories;
    readonly FilterList _filters;

    public Picker(Options categories, Options filters, ContentSet items, bool multiSelect, SettingsFile settings)
    {
      MinimumSize = new Size(300, 150);
      Spacing = 0;
      Padding = 0;
      Orientation = Orientation.Horizontal;
      VerticalContentAlignment = VerticalAlignment.Stretch;

      _categories = new CategoryList(categories);
      _filters = new FilterList(filters);

      ContentGrid = new ContentGrid(items, multiSelect, settings);

      _categories.SelectionChanged += FilterChangedHandler;
      _filters.SelectionChanged += FilterChangedHandler;
      var scroll = new Scrollable() { Content = ContentGrid, ExpandContentWidth = true };

      Items.Add(new StackLayoutItem(_categories, false));
      Items.Add(new StackLayoutItem(_filters, false));
      Items.Add(new StackLayoutItem(scroll, true));

      // Applies the persisted selections once the picker is first shown, since no SelectionChanged
      // fires before then.
      Shown += (_, __) => FilterChangedHandler(this, EventArgs.Empty);
    }

    public ContentSet ContentItems => ContentGrid.Items;
    public ContentGrid ContentGrid { get; }
    public Content[] SelectedItems => ContentGrid.SelectedItems;

    /// <summary>
    /// Rebuilds both name sets from scratch on every change and hands them to the grid, whichever
    /// list changed.
    /// </summary>
    void FilterChangedHandler(object sender, EventArgs e)
    {
      var categoryFilter = new System.Collections.Generic.HashSet<string>();
      foreach (var option in _categories.SelectedCategories) { categoryFilter.Add(option.Nomen.Name); }

      var textFilter = new System.Collections.Generic.HashSet<string>();
      foreach (var filter in _filters.SelectedFilters) { textFilter.Add(filter.Nomen.Name); }

      ContentGrid.UpdateVisibleItems(categoryFilter, textFilter);
    }
    internal bool CategorySelected(string name) => _categories.Options.IsSelected(name);
    internal bool FilterSelected(string name) => _filters.Options.IsSelected(name);

    /// <summary>
    /// Each factory builds a fresh Picker and returns it alongside its host window so callers can
    /// read SelectedItems afterwards.
    /// </summary>
    public static (Form, Picker) AsForm(Options categories, Options filters, ContentSet items,
      bool multiSelect, SettingsFile settings)
    {
      var picker = new Picker(categories, filters, items, multiSelect, settings);
      var form = new Form() { Resizable = true, Content = picker };
      return (form, picker);
    }
    public static (FloatingForm, Picker) AsFloatingForm(Options categories, Options filters, ContentSet items,
      bool multiSelect, SettingsFile settings)
    {
      var picker = new Picker(categories, filters, items, multiSelect, settings);
      var form = new FloatingForm() { Resizable = true, Content = picker };
      return (form, picker);
    }
    public static (Dialog<DialogResult>, Picker) AsDialog(Options categories, Options filters, ContentSet items,
      bool multiSelect, SettingsFile settings)
    {
      var picker = new Picker(categories, filters, items, multiSelect, settings);
      var ok = new Button() { Text = "OK" };
      var cancel = new Button() { Text = "Cancel" };
      var dialog = new Dialog<DialogResult>()
      {
        Padding = 0,
        AutoSize = true,
        Resizable = true,
        Maximizable = false,
        Minimizable = false,
        ShowInTaskbar = false,
        Content = picker,
        DefaultButton = ok,
        AbortButton = cancel,
      };
      dialog.PositiveButtons.Add(ok);
      dialog.NegativeButtons.Add(cancel);

      ok.Click += (_, __) => dialog.Close(DialogResult.Ok);
      cancel.Click += (_, __) => dialog.Close(DialogResult.Cancel);

      // A double-click anywhere on the picker confirms the dialog, the same as OK.
      picker.MouseDoubleClick += (_, __) => dialog.Close(DialogResult.Ok);
      return (dialog, picker);
    }
  }
}
