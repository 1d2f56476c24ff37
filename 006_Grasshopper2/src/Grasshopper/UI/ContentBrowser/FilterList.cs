using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Tooltip;
using System;
using System.Collections.Generic;

namespace Grasshopper.UI.ContentBrowser
{
  /// <summary>
  /// Vertical strip of icon toggles, one per filter. All per-filter arrays share one index and
  /// length, fixed at construction; later changes to the Options object do not reach this control.
  /// </summary>
  internal sealed class FilterList : FlexControl
  {
    private readonly Option[] _filters;
    private readonly bool[] _selected;
    private readonly Rectangle[] _frames;
    private readonly Animated<float>[] _uxEdges;

    private const int FrameRadius = 3;
    private const int FramePadding = 5;
    private const int FrameSize = 28;
    private const int IconSize = 24;

    public FilterList(Options filters)
    {
      AllowPan = false;
      AllowZoom = false;
      AllowDrop = false;
      BackgroundColor = SystemColors.WindowBackground.MoveTo(SystemColors.ControlText, 0.2f);

      // GetArrays hands over array copies, so toggling here changes _selected but never the
      // Options the caller passed in.
      filters.GetArrays(out _filters, out _selected);
      _frames = new Rectangle[_filters.Length];
      _uxEdges = new Animated<float>[_filters.Length];
      // Every hover edge starts finished at 0, so no border shows until the mouse first moves over
      // a frame.
      _uxEdges.SetAll(Animators.Finished(0.0f, Duration.Fast, Motion.Linear));

      IdealWidth = ComputeIdealWidth();
      Width = IdealWidth;

      Draw += DrawHandler;
      MouseDown += MouseDownHandler;
      MouseHover += HoverHandler;
      MouseMove += MouseMoveHandler;
      MouseLeave += MouseLeaveHandler;
    }

    public int IdealWidth { get; }
    /// <summary>
    /// One frame column plus padding on both sides: 2 * 5 + 28 = 38 pixels.
    /// </summary>
    private int ComputeIdealWidth() => 2 * FramePadding + FrameSize;

    public event EventHandler SelectionChanged;
    public IEnumerable<Option> SelectedFilters
    {
      get
      {
        // Yields in declaration order and reads live state, so enumerating after a toggle reflects
        // the new selection.
        for (var i = 0; i < _selected.Length; i++)
          if (_selected[i])
            yield return _filters[i];
      }
    }

    /// <summary>
    /// Returns false both for an unknown name and for a known but deselected filter.
    /// </summary>
    public bool IsSelected(string name)
    {
      for (var i = 0; i < _filters.Length; i++)
        if (string.Equals(_filters[i].Nomen.Name, name, StringComparison.InvariantCulture))
          return _selected[i];

      return false;
    }

    #region Events

    private void HoverHandler(object sender, MouseHoverEventArgs e)
    {
      for (var i = 0; i < _frames.Length; i++)
        if (_frames[i].Contains(e.ControlPoint))
        {
          // Non-selectable filters explain why clicking them does nothing, with wording chosen by
          // their fixed state.
          if (_filters[i].Selectable)
            Frame.Show(_filters[i].Icon, _filters[i].Nomen.Name, _filters[i].Nomen.Info);
          else if (_selected[i])
            Frame.Show(_filters[i].Icon, _filters[i].Nomen.Name, "This filter cannot be manually disabled");
          else
            Frame.Show(_filters[i].Icon, _filters[i].Nomen.Name, "This filter cannot be manually enabled");

          break;
        }
    }

    /// <summary>
    /// Only selectable filters toggle; clicks on locked ones or on empty space are ignored and
    /// raise no event.
    /// </summary>
    private void MouseDownHandler(object sender, Eto.Forms.MouseEventArgs e)
    {
      for (var i = 0; i < _uxEdges.Length; i++)
        if (_filters[i].Selectable && _frames[i].Contains(e.Location))
        {
          _selected[i] = !_selected[i];
          Invalidate();
          SelectionChanged?.Invoke(this, EventArgs.Empty);
          break;
        }
    }

    private void MouseMoveHandler(object sender, Eto.Forms.MouseEventArgs e)
    {
      // Sets each animation target: 1 for the selectable frame under the cursor, 0 for all others,
      // so borders fade in and out.
      for (var i = 0; i < _uxEdges.Length; i++)
        _uxEdges[i] += _filters[i].Selectable && _frames[i].Contains(e.Location) ? 1f : 0f;

      Invalidate();
    }

    private void MouseLeaveHandler(object sender, Eto.Forms.MouseEventArgs e)
    {
      // Sends every edge back towards 0 so no border stays lit after the cursor leaves.
      for (var i = 0; i < _uxEdges.Length; i++)
        _uxEdges[i] += 0f;

      Invalidate();
    }

    /// <summary>
    /// Centres the stack vertically. For 3 filters: 3 * 28 + 2 * 5 = 94 pixels tall, starting at
    /// Height / 2 - 47.
    /// </summary>
    private void Layout()
    {
      // With no filters the height formula would give a negative padding count; there is nothing
      // to place anyway.
      if (_filters.Length == 0) return;

      // Stack the frames vertically
      var totalFrameHeight = _frames.Length * FrameSize + (_frames.Length - 1) * FramePadding;
      var at = Height / 2 - totalFrameHeight / 2;

      for (var i = 0; i < _frames.Length; i++)
      {
        _frames[i] = new Rectangle(FramePadding, at, FrameSize, FrameSize);
        at += FrameSize + FramePadding;
      }
    }

    private void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      // Layout runs on every draw so frames follow the current Height; hit tests use the frames
      // from the last draw.
      Layout();

      DrawFilterFraming(e.Graphics.ControlContext);

      for (var i = 0; i < _filters.Length; i++)
      {
        var uxEdge = e.Graphics.ControlContext.Animate(_uxEdges[i]);
        DrawFilter(e.Graphics.ControlContext, _filters[i], _frames[i], _selected[i], uxEdge);
      }
    }

    /// <summary>
    /// Merges each run of adjacent selected frames into one rounded background, so consecutive
    /// selections read as one block.
    /// </summary>
    private void DrawFilterFraming(Context context)
    {
      for (var at = -1; ++at < _frames.Length;)
        if (_selected[at])
        {
          var frame = _frames[at];
          for (var after = at + 1; after < _frames.Length; after++)
          {
            // Advances the outer index past the run; the first unselected frame after it is
            // skipped by the outer loop, which is fine because it is not selected.
            at = after;
            if (!_selected[after]) break;
            else frame.Union(_frames[after]);
          }

          using (var framePath = frame.ToRoundedRectangle(FrameRadius))
            context.Graphics.FillPath(SystemColors.WindowBackground, framePath);
        }
    }

    private void DrawFilter(Context context, Option filter, RectangleF frame, bool selected, float uxEdge)
    {
      // Icon
      var background = BackgroundColor;
      // Unselected icons sit on the strip colour with weaker contrast; selected ones sit on the
      // window background with stronger contrast.
      var foreground = background.Contrast(0.3f);

      if (selected)
      {
        background = SystemColors.WindowBackground;
        foreground = background.Contrast(0.6f);
      }

      var iconFrame = RectangleF.FromCenter(frame.Center, new SizeF(IconSize, IconSize));
      var iconContext = new IconContext(context, iconFrame, background);
      filter.Icon?.Draw(iconContext);

      // Border
      if (uxEdge > 0.0f)
        using (var framePath = frame.ToRoundedRectangle(FrameRadius))
          context.Graphics.DrawPath(background.MoveTo(foreground, uxEdge), framePath);
    }

    #endregion
  }

  /// <summary>
  /// Defines a type of Option that can be specified in the UI when constructing a picking context.
  /// </summary>
  public sealed class Option
  {
    /// <summary>
    /// Nomen is required because names identify options; icon may be null and is then simply not
    /// drawn.
    /// </summary>
    public Option(Nomen nomen, IIcon icon = null, bool selectable = true)
    {
      Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
      Icon = icon;
      Selectable = selectable;
    }

    /// <summary>
    /// Gets the title, info, directory, source, versionId, rank, and URL associated with the Option.
    /// </summary>
    public Nomen Nomen { get; }
    /// <summary>
    /// Gets the icon associated with the Option.
    /// </summary>
    public IIcon Icon { get; }
    /// <summary>
    /// Gets a boolean that is true if the Option can be toggled in the UI.
    /// </summary>
    public bool Selectable { get; }
  }

  /// <summary>
  /// Represents a set of Options, each of which can be 'selected' or 'deselected' via a UI.
  /// </summary>
  public sealed class Options : IEnumerable<Option>
  {
    private readonly List<Option> _options = new List<Option>();
    private readonly List<bool> _selected = new List<bool>();

    /// <summary>
    /// Adds an Option to the collection of Options.
    /// </summary>
    /// <param name="name">The name of the Option.</param>
    /// <param name="info">The info of the Option.</param>
    /// <param name="icon">The icon of the Option.</param>
    /// <param name="selectable">True if the Option can be toggled by the user in the UI.</param>
    /// <param name="selected">True if the Option is selected by default.</param>
    public void Add(string name, string info, IIcon icon, bool selectable, bool selected) => Add(
      new Nomen(name, info), icon, selectable, selected
      );
    
    /// <summary>
    /// Adds an Option to the collection of Options.
    /// </summary>
    /// <param name="nomen">The nomen of the new Option.</param>
    /// <param name="icon">The icon of the new Option.</param>
    /// <param name="selectable">True if the Option can be toggled by the user in the UI.</param>
    /// <param name="selected">True if the Option is selected by default.</param>
    public void Add(Nomen nomen, IIcon icon, bool selectable, bool selected) => Add(
      new Option(nomen, icon, selectable), selected
      );

    /// <summary>
    /// Adds an Option to the collection of Options.
    /// </summary>
    /// <param name="category">The new Option.</param>
    /// <param name="selected">True if the Option is selected by default.</param>
    public void Add(Option category, bool selected)
    {
      // Names are compared with invariant culture and case-sensitively, matching the lookups in
      // FilterList and Picker.
      foreach (var probe in _options)
        if (string.Equals(probe.Nomen.Name, category.Nomen.Name, StringComparison.InvariantCulture))
          throw new ArgumentException("All options must have unique names.");

      _options.Add(category);
      // _options and _selected grow together, so an index always pairs an option with its default
      // state.
      _selected.Add(selected);
    }

    internal void GetArrays(out Option[] options, out bool[] selected)
    {
      options = _options.ToArray();
      selected = _selected.ToArray();
    }

    IEnumerator<Option> IEnumerable<Option>.GetEnumerator() => _options.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _options.GetEnumerator();
  }
}
