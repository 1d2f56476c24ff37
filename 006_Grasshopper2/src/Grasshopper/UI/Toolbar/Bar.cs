/*
 * Arranges a row of toolbar elements horizontally and paints them as rounded panels separated by
 * spacers. Elements join through Add or the Add helpers, each of which marks the layout dirty. The
 * host then assigns Bounds, calls Layout and calls Render, and Render draws nothing while the
 * layout is still dirty. Layout gives every element its minimum width, hands leftover width either
 * to unbounded elements or in proportion to each element's spare room, and then stacks them left
 * to right inside the element frame. Toggles made by AddToggle enable or disable the run of
 * same-section elements that follows them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Tooltip;
using Rhino;

namespace Grasshopper.UI.Toolbar
{
  public sealed class Bar : AbstractResponsive
  {
    public const int CategoryHeight = 12;
    public const int DefaultElementHeight = 20;


    /// <summary>
    /// Elements in display order; layout, frame grouping, chapter labels and toggle ranges all
    /// follow this order.
    /// </summary>
    private readonly List<BarElement> _elements = new List<BarElement>();
    /// <summary>
    /// Starts true so the first Layout runs; Add, MoveElementAfter and a changed Bounds set it
    /// again, and Layout clears it.
    /// </summary>
    private bool _dirty = true;
    private BarStyle _style;

    private RectangleF _bounds = RectangleF.Empty;

    #region constructor

    public Bar()
    {
      Enabled = true;
      ElementHeight = DefaultElementHeight;
      Style = BarStyle.Default;
    }

    public Bar(params BarElement[] elements)
      : this()
    {
      foreach (var element in elements)
        Add(element);
    }

    #endregion

    #region properties

    public int ElementHeight { get; set; }

    internal Action InvalidateCallback { get; set; }

    public BarStyle Style
    {
      get => _style ?? BarStyle.Default;
      set
      {
        // A null style falls back to the default, and assigning the instance already held skips
        // the repaint request.
        value ??= BarStyle.Default;
        if (ReferenceEquals(value, _style))
          return;
        _style = value;
        InvalidateCallback?.Invoke();
      }
    }

    public int Count => _elements.Count;

    public bool Enabled { get; set; }

    public BarElement this[int index] => _elements[index];

    /// <summary>
    /// Returns the first non-spacer element whose name equals the argument by ordinal comparison,
    /// or null when none does.
    /// </summary>
    public BarElement this[string name]
    {
      get
      {
        foreach (var element in _elements)
        {
          if (element is Spacer)
            continue;
          if (element.Nomen.Name.Equals(name))
            return element;
        }
        return null;
      }
    }

    /// <summary>
    /// Yields by index rather than exposing the list, so elements can only be added through Add,
    /// which sets ownership and the dirty flag.
    /// </summary>
    public IEnumerable<BarElement> Elements
    {
      get
      {
        for (var i = 0; i < _elements.Count; i++)
          yield return _elements[i];
      }
    }

    public int IndexOf(BarElement element) => _elements.IndexOf(element);

    /// <summary>
    /// Returns the first element in list order whose bounds hold the point, or null; spacers can be
    /// returned, so callers must filter them.
    /// </summary>
    public BarElement ElementAt(PointF point)
    {
      foreach (var element in _elements)
      {
        if (element.Bounds.Contains(point, 0f))
          return element;
      }
      return null;
    }

    public int MinimumWidth
    {
      get
      {
        var result = 0;
        foreach (var element in _elements)
          result += element.MinimumWidth;
        return result;
      }
    }

    /// <summary>
    /// Sums in a long because unbounded elements report int.MaxValue; for example widths 100 and
    /// int.MaxValue would overflow an int, so the result is clamped to int.MaxValue.
    /// </summary>
    public int MaximumWidth
    {
      get
      {
        var result = 0L;
        foreach (var element in _elements)
          result += element.MaximumWidth;
        if (result >= int.MaxValue)
          return int.MaxValue;
        return (int)result;
      }
    }

    /// <summary>
    /// Adds 8 to the element height, plus 12 when categories are drawn; with the default element
    /// height of 20 this gives 28, or 40 with category labels.
    /// </summary>
    public int Height
    {
      get
      {
        var result = ElementHeight + 8;
        if (_style.DrawCategories)
          result += 12;
        return result;
      }
    }

    #endregion

    #region methods

    /// <summary>
    /// Unlike the string indexer this filters by type instead of skipping spacers, and returns the
    /// first match or null.
    /// </summary>
    public T Find<T>(string name) where T : BarElement
    {
      foreach (var bar in _elements)
      {
        if (bar is T t && string.Equals(t.Nomen.Name, name))
          return (T)bar;
      }
      return null;
    }

    #endregion

    #region creation and management

    /// <summary>
    /// An element can belong to one bar only, so adding it twice, even to the same bar, throws.
    /// </summary>
    public void Add(BarElement element)
    {
      if (element == null)
        throw new ArgumentNullException("element");
      if (element.Bar != null)
        throw new ArgumentException("Elements may not already be assigned to a toolbar.");
      element.Bar = this;
      AddChild(element);
      _elements.Add(element);
      _dirty = true;
    }

    /// <summary>
    /// The default spacer has minimum and maximum width 5, so neither stretch pass ever widens it.
    /// </summary>
    public Spacer AddSpacer(string chapterName = null, string sectionName = null) => AddSpacer(new Nomen(string.Empty, string.Empty, chapterName, sectionName), 5, 5);

    public Spacer AddSpacer(Nomen nomen, int minimumWidth, int maximumWidth)
    {
      var thing = new Spacer(nomen, minimumWidth, maximumWidth);
      Add(thing);
      return thing;
    }

    public PushOption AddPushOption(IIcon icon, Nomen nomen, bool initial, Action<bool> callback = null, Keys keys = Keys.None)
    {
      var result = new PushOption(icon, nomen, initial, callback) { KeyCode = keys };
      Add(result);
      return result;
    }
    public SlideOption AddSlideOption(IIcon icon, Nomen nomen, string onText, string offText, bool initial, Action<bool> callback = null, Keys keys = Keys.None)
    {
      var result = new SlideOption(icon, nomen, onText, offText, initial, callback) { KeyCode = keys };
      Add(result);
      return result;
    }

    public PushButton AddPushButton(IIcon icon, Nomen nomen, Action callback = null, Keys keys = Keys.None)
    {
      var result = new PushButton(icon, nomen, callback) { KeyCode = keys };
      Add(result);
      return result;
    }

    public TextField AddTextField(IIcon icon, Nomen nomen, string initial, string placeholder)
    {
      var thing = new TextField(icon, nomen, initial, placeholder);
      Add(thing);
      return thing;
    }

    /// <summary>
    /// A null array passed explicitly is replaced by an empty one, so the state handler always
    /// receives an array.
    /// </summary>
    public PushOption AddToggle(Nomen nomen, bool initialState, params string[] additionalAffectedSections)
    {
      if (additionalAffectedSections is null)
      {
        additionalAffectedSections = Array.Empty<string>();
      }
      
      var icon = new ToggleIcon(initialState);
      var option = this.AddPushOption(icon, nomen, initialState);
      // Each state change re-enables or disables the elements after this toggle; see
      // OverrideToggle.
      option.StateChanged += (sender, args) => OverrideToggle(this, (PushOption)sender, args, additionalAffectedSections);
      option.SetSizeLimits(16, 16);
      option.OnColour = OpenColor.Gray8;
      option.OffColour = OpenColor.Gray3;
      return option;
    }

    /// <summary>
    /// Walks the elements in order and, once past the toggle, sets Enabled to the new state on each
    /// following element whose section matches. It stops at the first non-matching element, so only
    /// the contiguous run right after the toggle is affected. Example: toggle in section A followed
    /// by A, A, B, A sets the first two and leaves the last untouched.
    /// </summary>
    private static void OverrideToggle(Bar bar, PushOption toggle, bool state, string[] sections)
    {
      bool Matches(string section)
      {
        // The toggle's own section is compared case-sensitively, while the additional sections are
        // compared ignoring case.
        if (!string.Equals(toggle.Nomen.Section, section, StringComparison.Ordinal))
        {
          if (sections is not null)
          {
            foreach (var secondary in sections)
            {
              if (!string.Equals(secondary, section, StringComparison.OrdinalIgnoreCase))
                continue;
              return true;
            }
          }
          return false;
        }
        return true;
      }

      var matching = false;
      foreach (var element in bar.Elements)
      {
        if (matching)
        {
          if (!Matches(element.Nomen.Section))
            break;
          element.Enabled = state;
        }
        else if (ReferenceEquals(toggle, element))
        {
          matching = true;
        }
      }

      // Enabled changes do not mark the layout dirty, so the host is asked to repaint directly.
      bar.InvalidateCallback?.Invoke();
    }
    #endregion

    #region ordering

    /// <summary>
    /// Returns false when either element is absent or both are the same. Example: in [A,B,C,D],
    /// moving A after C removes A, lowers the target from 2 to 1, and inserts at 2, giving
    /// [B,C,A,D].
    /// </summary>
    public bool MoveElementAfter(BarElement elementToMove, BarElement precedingElement)
    {
      var target = _elements.IndexOf(precedingElement);
      var origin = _elements.IndexOf(elementToMove);

      if (target < 0 || origin < 0 || target == origin)
        return false;
      _elements.RemoveAt(origin);
      // Removing an element before the target shifts the target one place left, hence the
      // decrement.
      if (origin < target)
        target--;
      // The list order changes, so the layout is marked dirty and positions update on the next
      // Layout call.
      _elements.Insert(target + 1, elementToMove);
      _dirty = true;
      return true;
    }

    #endregion

    #region bounds

    public RectangleF Bounds
    {
      get => _bounds;
      set
      {
        // Heights are inflexible...
        value.Height = Height;

        if (value.Equals(_bounds))
          return;
        _dirty = true;

        _bounds = value;
        // The element row sits 2 units below the top and one unit narrower than the bounds; bounds
        // at x 0, y 0, width 300 with element height 20 give a frame of (0, 2, 299, 20).
        ElementFrame = new RectangleF(Bounds.X, Bounds.Top + 2, Bounds.Width - 1, ElementHeight);
      }
    }

    private RectangleF ElementFrame { get; set; }

    #endregion

    #region layout

    /// <summary>
    /// Bounds must be assigned first, since the stretch and stack passes read ElementFrame.
    /// </summary>
    public void Layout()
    {
      if (!_dirty)
        return;
      // The flag is cleared before the early exits, so an empty or tiny bar counts as laid out
      // until something marks it dirty again.
      _dirty = false;

      if (Count == 0)
        return;
      if (_bounds.Width < 5)
        return;
      if (_bounds.Height < 5)
        return;

      // The order matters: stretch reads the minimum widths set by the first pass, and stack only
      // positions the final widths.
      LayoutMinimal();
      LayoutStretch();
      LayoutStack();
    }

    private void LayoutMinimal()
    {
      for (var i = 0; i < _elements.Count; i++)
      {
        // Positions here are placeholders; only the widths carry into the next passes, and
        // stacking replaces the height as well.
        var frame = new RectangleF(0f, 0f, _elements[i].MinimumWidth, ElementHeight - 1);
        _elements[i].Bounds = frame;
      }
    }

    private void LayoutStretch()
    {
      var total = ElementFrame.Width;
      var actual = Maths.Sum(_elements, e => e.Bounds.Width);
      var remainder = total - actual;

      // With less than one unit to spare nothing grows, and a row wider than the frame is left as
      // is.
      if (remainder < 1)
        return;

      if (LayoutStretchInfinite(remainder))
        return;

      LayoutStretchFinite(remainder);
    }

    /// <summary>
    /// If any element is unbounded, all spare width is split equally among unbounded elements and
    /// bounded ones stay at minimum; a remainder of 90 over three unbounded elements adds 30 to
    /// each.
    /// </summary>
    private bool LayoutStretchInfinite(float remainder)
    {
      var count = 0;
      foreach (var element in _elements)
      {
        if (element.MaximumWidth == int.MaxValue)
          count += 1;
      }
      if (count == 0)
        return false;

      var width = remainder / count;

      foreach (var element in _elements)
      {
        if (element.MaximumWidth == int.MaxValue)
          element.Bounds = element.Bounds.AdjustSides(0, 0, width, 0);
      }

      return true;
    }

    /// <summary>
    /// Spare width is shared in proportion to each element's room (maximum minus minimum). Example:
    /// remainder 60 with rooms 10 and 50 adds 10 and 50; a remainder of 120 would add 20 to the
    /// first, clamped back to its maximum, and the clamped surplus is not passed on.
    /// </summary>
    private void LayoutStretchFinite(float remainder)
    {
      var totalRoom = 0f;
      var units = new int[_elements.Count];
      for (var i = 0; i < _elements.Count; i++)
      {
        var maxW = _elements[i].MaximumWidth;
        var minW = _elements[i].MinimumWidth;
        var room = maxW - minW;
        units[i] = room;
        totalRoom += room;
      }

      if (totalRoom < 1)
        return;

      for (var index = 0; index < _elements.Count; index++)
      {
        if (units[index] < 0.1)
          continue;
        var width = remainder * units[index] / totalRoom;
        var before = _elements[index].Bounds;
        before.Width += width;
        if (before.Width > _elements[index].MaximumWidth)
          before.Width = _elements[index].MaximumWidth;
        _elements[index].Bounds = before;
      }
    }

    /// <summary>
    /// Places elements edge to edge from the frame's left, each starting at the previous element's
    /// right, all sharing the frame's top and height.
    /// </summary>
    private void LayoutStack()
    {
      var frame = ElementFrame;
      var cursor = frame.Left;

      foreach (var element in _elements)
      {
        var before = element.Bounds;
        element.Bounds = new RectangleF(cursor, frame.Top, before.Width, frame.Height);
        cursor = element.Bounds.Right;
      }
    }
    #endregion

    #region rendering

    public void Render(Context context)
    {
      // Render relies on Layout having run for the current bounds; while dirty, element positions
      // would be stale.
      if (_dirty || _bounds.Width < 3 || _bounds.Height < 3)
        return;

      var frames = ElementFrames();

      DrawBackground(context, frames);
      DrawElements(context);
      DrawForeground(context, frames);
      DrawShadowsOnElements(context);
      DrawShadowsOnSurrounding(context);

      if (Style.DrawCategories)
        DrawLabels(context);
    }

    /// <summary>
    /// Merges each run of consecutive non-spacer elements into one rectangle; spacers end a run, so
    /// [B1, B2, spacer, B3] gives two frames, and leading or repeated spacers add no empty frames.
    /// </summary>
    private RectangleF[] ElementFrames()
    {
      var result = new List<RectangleF>();

      var composite = RectangleF.Empty;
      for (var i = 0; i < _elements.Count; i++)
      {
        if (_elements[i] is Spacer)
        {
          if (!composite.IsEmpty)
            result.Add(composite);
          composite = RectangleF.Empty;
          continue;
        }
        var bounds = _elements[i].Bounds;
        if (composite.IsEmpty)
          composite = bounds;
        // On the first element of a run this unites the rectangle with itself, which leaves it
        // unchanged.
        composite.Union(bounds);
      }

      if (!composite.IsEmpty)
        result.Add(composite);

      return result.ToArray();
    }

    /// <summary>
    /// Fills each frame's rounded shape with the translucent border colour, then the copy with its
    /// top side adjusted by 4 with the fill colour, so a band of border colour remains along that
    /// edge.
    /// </summary>
    private void DrawBackground(Context context, RectangleF[] frames)
    {
      foreach (var frame in frames)
      {
        var top = new RectangleF(frame.X, frame.Y, frame.Width, 6);

        using var path = frame.ToRoundedRectangle(Style.LargeRadius);
        using var shallow = frame.AdjustSides(0, -4, 0, 0).ToRoundedRectangle(Style.LargeRadius);
        using var header = top.ToRoundedRectangle(new CornerRadii(Style.LargeRadius, 0, Style.LargeRadius, 0));

        var border = SystemColors.ControlText.WithA(0.3f);
        var fill = SystemColors.Control.WithA(0.5f);
        var shade = Colors.Black.WithA(0.2f);
        var nil = Colors.Black.WithA(0f);

        context.Graphics.FillPath(border, path);
        context.Graphics.FillPath(fill, shallow);

        // Shades a 6-unit strip at the frame's top from 20 percent black to transparent, with only
        // two corners rounded.
        using var lgb = new LinearGradientBrush(top, shade, nil, 90);
        context.Graphics.FillPath(lgb, header);

        context.Graphics.DrawPath(SystemColors.ControlText, path);
      }
    }

    private void DrawElements(Context context)
    {
      for (var i = 0; i < _elements.Count; i++)
        _elements[i].Draw(context);
    }

    /// <summary>
    /// Builds one path from the rectangle spanning the bar from the middle of the element row to
    /// its bottom, plus a U-shaped bite along the lower rounded edge of each frame, fills it with
    /// the window background, then strokes each bite.
    /// </summary>
    private void DrawForeground(Context context, RectangleF[] frames)
    {
      if (frames.Length == 0)
        return;

      // The sides reach half a unit past the bounds on each side.
      var l = _bounds.Left - 0.5f;
      var r = _bounds.Right + 0.5f;
      var t = ElementFrame.MiddleY;
      var b = _bounds.Bottom;

      var cutouts = new GraphicsPath[frames.Length];

      using (var path = new GraphicsPath())
      {
        path.AddLines(new[]
        {
          new PointF(r, t),
          new PointF(r, b),
          new PointF(l, b),
          new PointF(l, t),
        });

        var rad = Style.LargeRadius;
        for (var k = 0; k < frames.Length; k++)
        {
          var left = frames[k].Left;
          var right = frames[k].Right;
          var top = frames[k].MiddleY;
          var bottom = frames[k].Bottom;

          var bite = new GraphicsPath();
          bite.AddLine(left, top, left, bottom - rad);
          bite.AddArcLowerLeft(frames[k], rad);
          bite.AddLine(left + rad, bottom, right - rad, bottom);
          bite.AddArcLowerRight(frames[k], rad);
          bite.AddLine(right, bottom - rad, right, top);

          cutouts[k] = bite;
          // A clone goes into the combined path so the original bite can still be stroked
          // separately afterwards.
          path.AddPath(bite.Clone());
        }

        path.CloseFigure();

        context.Graphics.FillPath(SystemColors.WindowBackground, path);
      }

      foreach (var cutout in cutouts)
      {
        context.Graphics.DrawPath(SystemColors.ControlText, cutout);
        cutout.Dispose();
      }
    }

    /// <summary>
    /// Where a sub-element's slab sits lower than its frame, a shadow twice that offset deep is
    /// drawn; a 1.5 offset gives 3, with path and bounds supplied by MessageBar.
    /// </summary>
    private void DrawShadowsOnElements(Context context)
    {
      var glowColour = new Color(0f, 0f, 0f, 0.2f);
      var clearColour = new Color(0f, 0f, 0f, 0f);

      foreach (var element in _elements)
      {
        foreach (var (frame, slab) in element.SubElementShapes)
        {
          if (slab.Bounds.Y <= frame.Y) continue;

          var room = 2 * (slab.Bounds.Y - frame.Y);
          slab.MessageBar(room, out var path, out var bounds);
          using var lgb = new LinearGradientBrush(bounds, glowColour, clearColour, 90);
          context.Graphics.FillPath(lgb, path);
          path.Dispose();
        }
      }
    }

    /// <summary>
    /// Where a slab sits above its frame, a strip under the frame fades out over min(6, 4 ×
    /// offset); an offset of 1 gives 4 and an offset of 2 gives 6.
    /// </summary>
    private void DrawShadowsOnSurrounding(Context context)
    {
      var glowColour = new Color(0f, 0f, 0f, 0.2f);
      var clearColour = new Color(0f, 0f, 0f, 0f);

      foreach (var element in _elements)
      {
        foreach (var (frame, slab) in element.SubElementShapes)
        {
          if (slab.Bounds.Y >= frame.Y) continue;

          var roomA = 6.0f;
          var roomB = 4 * (frame.Y - slab.Bounds.Y);
          var room = Math.Min(roomA, roomB);
          var strip = new RectangleF(frame.X, frame.Bottom, frame.Width, room);          
          using var lgb = new LinearGradientBrush(strip, glowColour, clearColour, 90);
          context.Graphics.FillRectangle(lgb, strip);
        }
      }
    }

    /// <summary>
    /// Finds runs of consecutive elements sharing a non-empty chapter (ordinal) and draws one
    /// bracket label per run; chapters [X, X, empty, Y, Y] give labels over elements 0–1 and 3–4.
    /// </summary>
    private void DrawLabels(Context context)
    {
      for (var start = 0; start < _elements.Count - 1; start++)
      {
        var cat = _elements[start].Nomen.Chapter;
        if (string.IsNullOrEmpty(cat))
          continue;
        var final = start;
        for (var i = final; i < _elements.Count; i++)
        {
          var catB = _elements[i].Nomen.Chapter;
          if (!string.Equals(cat, catB, StringComparison.Ordinal))
            break;
          final = i;
        }

        DrawLabel(context, start, final);
        // Jumping to the run's last index makes the loop increment resume after the run, so it is
        // not labelled again.
        start = final;
      }
    }

    /// <summary>
    /// The bracket runs from 4 units inside the first element's bottom-left to 4 units inside the
    /// last one's bottom-right, 2 units lower, in an 8-point label font at half-opacity black.
    /// </summary>
    private void DrawLabel(Context context, int i0, int i1)
    {
      if (i0 > i1)
        return;

      var startControl = _elements[i0];
      var finalControl = _elements[i1];
      var start = startControl.Bounds.BottomLeft.Move(4, 2);
      var final = finalControl.Bounds.BottomRight.Move(-4, 2);

      var font = SystemFonts.Label(8);
      var color = Colors.Black.WithA(0.5f);

      context.Graphics.DrawBracketLabel(font, color, start, final, startControl.Nomen.Chapter);
    }

    #endregion

    /// <summary>
    /// Draws a tick when on and a cross when off, from a single state whose initial value is 1 for
    /// on and 0 for off.
    /// </summary>
    internal sealed class ToggleIcon : AbstractIcon
    {
      public ToggleIcon(bool state) : base(IconType.Code) => AddState(new IconState(null, 0, 1, state ? 1 : 0));

      protected override void DrawInternal(IconContext context)
      {
        var outer = context.Frame.ToInnerSquare().AdjustSides(-1);
        var toggle = FindState(null);

        // Values above 0.5 count as on.
        var enabled = toggle.ValueUx.Value1 > 0.5;

        var foreground = context.ResolveSpecialColour(SpecialColour.Foreground);
        if (enabled)
        {
          // Tick points are fractions of the inset square: from the left point down to the bottom
          // point, then up to the top-right, with a pen a quarter of the square's width.
          var top = outer.PointAt(5 / 6f, 1 / 6f);
          var left = outer.PointAt(5 / 24f, 11 / 24f);
          var bottom = outer.PointAt(5 / 12f, 2 / 3f);

          using var pen = new Pen(foreground, outer.Width / 4);
          context.Context.Graphics.DrawLines(pen, left, bottom, top);
        }
        else
        {
          // Two diagonals between the quarter and three-quarter points form the cross.
          var a = outer.PointAt(3 / 4f, 1 / 4f);
          var b = outer.PointAt(1 / 4f, 1 / 4f);
          var c = outer.PointAt(1 / 4f, 3 / 4f);
          var d = outer.PointAt(3 / 4f, 3 / 4f);

          using var pen = new Pen(foreground, outer.Width / 4);
          context.Context.Graphics.DrawLine(pen, b, d);
          context.Context.Graphics.DrawLine(pen, c, a);
        }
      }
    }
  }
}
