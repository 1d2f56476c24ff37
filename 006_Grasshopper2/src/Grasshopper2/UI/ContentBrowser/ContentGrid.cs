/*
 * Shows a ContentSet as a scrollable grid of icon tiles grouped under chapter headers, with
 * selection, hover outlines, tooltips and context menus. The constructor wraps each Content in an
 * Item grouped by chapter, and the set's ItemsChanged event rebuilds those Items and reapplies the
 * last visibility filter. Changes to control size, icon size or visibility only mark the layout
 * dirty. The Draw handler runs Layout first, which gives each visible Item its frame and sets the
 * control height, then paints headers and tiles clipped to the parent Scrollable's view. Mouse and
 * key handlers edit Item.Selected and raise SelectionChanged or SelectionAccepted.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using System;
using System.Collections.Generic;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.UI.ContentBrowser
{
  public sealed class ContentGrid : FlexControl
  {
    #region Fields

    private readonly SettingsFile _settings;
    /// <summary>
    /// Chapter header rules from the last Layout, stored in increasing Y order, which DrawLines
    /// relies on to stop early.
    /// </summary>
    private readonly List<(LineF Line, string Title)> _lines = new List<(LineF, string)>();
    private ContentGridIconSize _size = ContentGridIconSize.Large;
    /// <summary>
    /// Last sets passed to UpdateVisibleItems, kept so that a rebuild after ItemsChanged can
    /// reapply them to the fresh Items.
    /// </summary>
    private HashSet<string> _lastCategories;
    private HashSet<string> _lastFilters;
    /// <summary>
    /// Items grouped per chapter, in the order each chapter is first met in the content set.
    /// </summary>
    private Item[][] _items;
    /// <summary>
    /// Set by InvalidateLayout and cleared by Layout, so frames are recomputed at most once per
    /// draw after a change.
    /// </summary>
    private bool _layoutDirty = true;

    private const int TilePadding = 2;    // Apply this padding within tiles.
    private const int TileSpacing = 4;    // Add this spacing between tiles.
    private const int GroupHeight = 20;   // Height of chapter group header.

    #endregion

    #region Construction

    public ContentGrid(ContentSet content, bool multiSelect, SettingsFile settings)
    {
      _settings = settings;
      if (settings != null)
      {
        // The stored number is cast straight to the enum, whose numeric value is also used as the
        // icon size in pixels throughout layout.
        int s = settings.Get("IconSize", 48);
        _size = (ContentGridIconSize)s;
      }

      AllowPan = false;
      AllowZoom = false;
      AllowScrollGesture = false;

      AllowDrop = false;

      MultiSelect = multiSelect;

      Items = content ?? throw new ArgumentNullException(nameof(content));
      // Items take their text widths from the current icon size, so the settings value has to be
      // read before this call.
      OrganiseItems(Items, out _items);

      Draw += DrawHandler;
      KeyDown += KeyDownHandler;
      MouseDown += MouseDownHandler;
      MouseDwell += MouseDwellHandler;
      MouseDwellDelay = TimeSpan.FromMilliseconds(1000);
      MouseMove += MouseMoveHandler;
      MouseLeave += MouseLeaveHandler;
      MouseDoubleClick += MouseDoubleClickHandler;

      BackgroundColor = OsColours.WindowBackground;

      content.ItemsChanged += (_, __) =>
      {
        // Rebuilding creates new Items that are all visible and unselected, so the remembered
        // filter must be applied again.
        OrganiseItems(content, out _items);
        ApplyVisibility(_lastCategories, _lastFilters);
        InvalidateLayout();
      };

      SizeChanged += (_, __) =>
      {
        InvalidateLayout();
      };
    }

    private void OrganiseItems(ContentSet content, out Item[][] items)
    {
      var names = new List<string>();
      var lists = new List<Item[]>();
      foreach (var item in content.Items)
      {
        // IndexOf is a linear scan, so chapters keep the order in which they are first met;
        // ContentSet yields its sections one after another, so each chapter's items end up
        // together.
        int index = names.IndexOf(item.Nomen.Chapter);
        if (index < 0)
        {
          names.Add(item.Nomen.Chapter);
          lists.Add(new[] { new Item(item, (TextMinWidth, TextMaxWidth)) });
        }
        else
          lists[index] = lists[index].Append(new Item(item, (TextMinWidth, TextMaxWidth)));
      }

      items = lists.ToArray();
    }

    public ContentSet Items { get; }

    internal void UpdateVisibleItems(HashSet<string> categories, HashSet<string> filters)
    {
      _lastCategories = categories;
      _lastFilters = filters;

      ApplyVisibility(categories, filters);
      InvalidateLayout();
    }

    /// <summary>
    /// An item stays visible only when its chapter is in categories and its section is in filters;
    /// for example, a chapter listed in categories whose section is missing from filters is hidden.
    /// </summary>
    private void ApplyVisibility(HashSet<string> categories, HashSet<string> filters)
    {
      bool IsVisible(Nomen nomen)
      {
        if (categories.Contains(nomen.Chapter))
        {
          if (filters.Contains(nomen.Section))
            return true;
        }

        return false;
      }

      // Until both sets are supplied nothing changes, so freshly built items stay visible.
      if (categories == null || filters == null)
        return;

      foreach (var item in AllItems)
        item.Visible = IsVisible(item.Content.Nomen);
    }

    #endregion

    #region Events

    public event EventHandler<ContentGridSelectionArgs> SelectionChanged;
    public event EventHandler<ContentGridSelectionArgs> SelectionAccepted;
    public event EventHandler<ContentGridItemContextMenuArgs> ItemContextMenu;

    #endregion

    #region Properties

    private IEnumerable<Item> AllItems
    {
      get
      {
        foreach (var l in _items)
          foreach (var i in l)
            yield return i;
      }
    }

    private IEnumerable<Item> VisibleItems
    {
      get
      {
        foreach (var item in AllItems)
        {
          if (item.Visible)
            yield return item;
        }
      }
    }

    /// <summary>
    /// Only visible items count, so selected items hidden by a filter are neither returned nor
    /// reported.
    /// </summary>
    public Content[] SelectedItems
    {
      get
      {
        var list = new List<Content>();
        foreach (var item in VisibleItems)
          if (item.Selected)
            list.Add(item.Content);

        return list.ToArray();
      }
    }

    public bool MultiSelect { get; }

    /// <summary>
    /// Returns the first visible item whose tile outline contains the point, or null over gaps and
    /// headers; frames come from the last Layout.
    /// </summary>
    private Item ItemAt(PointF point)
    {
      foreach (var item in VisibleItems)
      {
        if (item.Frame.Outline.Contains(point))
          return item;
      }

      return null;
    }

    #endregion

    #region Handlers

    private void KeyDownHandler(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        // Enter accepts the current visible selection; the key is marked handled even when nothing
        // is selected.
        case Keys.Enter:
          {
            var selection = SelectedItems;
            if (selection.Length > 0)
            {
              SelectionAccepted?.Invoke(this, new ContentGridSelectionArgs(selection));
            }

            e.Handled = true;
          }
          break;

        case Keys.Escape:
          {
            // Clears hidden items too.
            int n = SelectedItems.Length;
            // n counted only visible selections, so SelectionChanged fires only if a visible item
            // lost its selection, although hidden ones are cleared as well.
            foreach (var item in AllItems)
              item.Selected = false;

            if (n > 0)
              SelectionChanged?.Invoke(this, new ContentGridSelectionArgs(null));
            Invalidate();

            e.Handled = true;
          }
          break;
      }
    }

    private void MouseDwellHandler(object sender, MouseDwellEventArgs e)
    {
      // Runs after the 1000 ms dwell delay set in the constructor and shows the hovered item's
      // icon, name and info through Frame.Show.
      var item = ItemAt(e.ControlPoint);
      if (item != null)
        Frame.Show(item.Content.Icon, item.Content.Nomen.Name, item.Content.Nomen.Info);
    }

    private void MouseDownHandler(object sender, MouseEventArgs e)
    {
      switch (e.Buttons)
      {
        case MouseButtons.Alternate:
          MouseDownHandlerAlternate(e);
          break;

        case MouseButtons.Primary:
          MouseDownHandlerPrimary(e);
          break;
      }
    }

    private void MouseDownHandlerPrimary(MouseEventArgs e)
    {
      var item = ItemAt(e.Location);
      if (item == null)
      {
        // Nothing was hit, so clear current selection!

        int n = 0;
        // Only visible items are cleared here, unlike with Escape.
        foreach (var i in VisibleItems)
        {
          if (i.Selected)
          {
            i.Selected = false;
            n++;
          }
        }

        if (n > 0)
          SelectionChanged?.Invoke(this, new ContentGridSelectionArgs(null));
      }
      else
      {
        // Update the selection status of the hit item.

        switch (e.SelectionMode())
        {
          // Promote makes the hit item the only visible selection; clicking an item that is
          // already selected returns early, before Invalidate, and changes nothing.
          case SelectionMode.Promote:
            {
              // Keep selected items, if that actually leaves one item!

              bool prior = item.Selected;
              if (prior)
                return;

              foreach (var i in VisibleItems)
                i.Selected = ReferenceEquals(i, item);

              SelectionChanged?.Invoke(this, new ContentGridSelectionArgs(SelectedItems));
            }
            break;

          // Inverse toggles the hit item; turning it on keeps other selections only when
          // MultiSelect is set, otherwise it becomes the sole visible selection.
          case SelectionMode.Inverse:
            {
              bool prior = item.Selected;
              if (prior)
                item.Selected = false;
              else
              {
                if (MultiSelect)
                  item.Selected = !item.Selected;
                else
                {
                  foreach (var i in VisibleItems)
                    i.Selected = ReferenceEquals(i, item);
                }
              }

              SelectionChanged?.Invoke(this, new ContentGridSelectionArgs(SelectedItems));
            }
            break;

          // Include adds the hit item, or replaces the selection when MultiSelect is off; an item
          // that is already selected returns without raising the event.
          case SelectionMode.Include:
            {
              bool prior = item.Selected;
              if (prior)
                return;

              if (MultiSelect)
                item.Selected = true;
              else
              {
                foreach (var i in VisibleItems)
                  i.Selected = ReferenceEquals(i, item);
              }

              SelectionChanged?.Invoke(this, new ContentGridSelectionArgs(SelectedItems));
            }
            break;

          // Exclude only deselects the hit item, and does nothing if it was not selected.
          case SelectionMode.Exclude:
            {
              bool prior = item.Selected;
              if (!prior)
                return;

              item.Selected = false;
              SelectionChanged?.Invoke(this, new ContentGridSelectionArgs(SelectedItems));
            }
            break;
        }
      }

      // The early returns above skip this repaint; they leave the selection unchanged.
      Invalidate();
    }

    private void MouseDownHandlerAlternate(MouseEventArgs e)
    {
      var hit = ItemAt(e.Location);
      if (hit != null)
      {
        // The menu is built only when a handler exists, and shown only if handlers added entries
        // to it.
        if (ItemContextMenu is null)
          return;

        var menu = new ContextMenu();
        ItemContextMenu(this, new ContentGridItemContextMenuArgs(hit.Content, menu));
        if (menu.Items.Count > 0)
          menu.Show();
      }
      else
      {
        // Over empty space a radio menu switches the icon size, with the current size checked.
        var menu = new ContextMenu();
        menu.AddItem(Cmd.CreateRadio("Small Icons", "Display content items using small icons.", IconSize == ContentGridIconSize.Small, (_, __) =>
        {
          IconSize = ContentGridIconSize.Small;
          InvalidateLayout();
        }));
        menu.AddItem(Cmd.CreateRadio("Medium Icons", "Display content items using medium icons.", IconSize == ContentGridIconSize.Medium, (_, __) =>
        {
          IconSize = ContentGridIconSize.Medium;
          InvalidateLayout();
        }));
        menu.AddItem(Cmd.CreateRadio("Large Icons", "Display content items using large icons.", IconSize == ContentGridIconSize.Large, (_, __) =>
        {
          IconSize = ContentGridIconSize.Large;
          InvalidateLayout();
        }));

        menu.Show();
      }
    }

    /// <summary>
    /// Raises SelectionAccepted with the visible selection, and does nothing when that selection is
    /// empty.
    /// </summary>
    private void MouseDoubleClickHandler(object sender, MouseEventArgs e)
    {
      var selection = SelectedItems;
      if (selection.Length == 0)
        return;

      SelectionAccepted?.Invoke(this, new ContentGridSelectionArgs(selection));
    }

    /// <summary>
    /// Each visible item's UxEdge is driven with 1 while under the cursor and 0 otherwise; DrawItem
    /// turns the animated value into the alpha of the hover outline.
    /// </summary>
    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      foreach (var item in VisibleItems)
      {
        if (item.Frame.Outline.Contains(e.Location))
          item.UxEdge += 1f;
        else
          item.UxEdge += 0f;
      }

      Invalidate();
    }
    /// <summary>
    /// A new value is saved to the settings file, if one was given, and schedules a relayout;
    /// setting the same value does nothing.
    /// </summary>
    public ContentGridIconSize IconSize
    {
      get => _size;
      set
      {
        if (value != _size)
        {
          _size = value;

          _settings?.Set("IconSize", (int)value);

          InvalidateLayout();
          Invalidate();
        }
      }
    }
    /// <summary>
    /// For an icon size of 48 this gives max(60, 96) = 96 px, and TextMinWidth gives 60; small icon
    /// sizes are floored at 60 for the maximum.
    /// </summary>
    private int TextMaxWidth => Math.Max(60, 2 * (int)IconSize);

    private int TextMinWidth => 12 + (int)IconSize;

    /// <summary>
    /// Drives every visible hover animation back toward 0 when the pointer leaves.
    /// </summary>
    private void MouseLeaveHandler(object sender, MouseEventArgs e)
    {
      foreach (var item in VisibleItems)
        item.UxEdge += 0f;

      Invalidate();
    }

    #endregion

    #region Layout

    /// <summary>
    /// Tile rectangles in control coordinates: the whole tile, the icon square at its top and the
    /// text area below it.
    /// </summary>
    private readonly struct ItemFrame
    {
      public ItemFrame(Rectangle outline, Rectangle icon, Rectangle text)
      {
        Outline = outline;
        Icon = icon;
        Text = text;
      }

      public Rectangle Icon { get; }
      public Rectangle Text { get; }
      public Rectangle Outline { get; }
    }

    /// <summary>
    /// Per-content state for the grid: visibility and selection flags, the laid-out frame, a hover
    /// animation and pre-measured captions.
    /// </summary>
    private sealed class Item
    {
      public Item(Content content, (int, int) textWidth)
      {
        Visible = true;
        Content = content;
        // Starts as a finished animation at 0, so no hover outline is drawn until the mouse moves
        // over the tile.
        UxEdge = Animators.Finished(0f, Duration.Fast, Motion.EaseInOut);

        var font = OsFonts.Label();
        Text0 = ResolveText0(content.Nomen.Name, font, textWidth);
        // Width of the resolved caption; TextSize takes the widest of these to size every tile,
        // and DrawItem centres the text with it.
        TextWidth = Text0.Measure().Width;

        // Must come after the TextWidth assignment, since ResolveText1 reads TextWidth as its
        // maximum width.
        Text1 = ResolveText1(content.Nomen.Name, font);
      }

      /// <summary>
      /// Chooses one line, two lines or a trimmed block, with textWidth as (minimum, maximum). With
      /// (60, 96): a 50 px name stays on one line, and an 80 px name without spaces also stays on
      /// one line. An 80 px name with a space is broken into two parts, joined by a newline if the
      /// wider part is at most 96 px. Otherwise the full name wraps at 96 px and is trimmed with an
      /// ellipsis at two lines.
      /// </summary>
      private FormattedText ResolveText0(string text, Font font, (float, float) textWidth)
      {
        var size = font.MeasureString(text);
        float lineHeight = font.ComputeLineHeight();

        if (size.Width <= textWidth.Item1 || (size.Width <= textWidth.Item2 && !text.Contains(" ")))
        {
          return new FormattedText
          {
            Font = font,
            Text = text,
            MaximumWidth = (int)Math.Ceiling(size.Width),
            MaximumHeight = 1f * lineHeight,
            Alignment = FormattedTextAlignment.Center,
            Wrap = FormattedTextWrapMode.Word,
            Trimming = FormattedTextTrimming.WordEllipsis,
          };
        }

        var split = text.Break(font, 2, new[] { ' ', '-' }, new[] { '#' });
        if (split.Length == 2)
        {
          var size0 = font.MeasureString(split[0]);
          var size1 = font.MeasureString(split[1]);
          float maxWidth = Math.Max(size0.Width, size1.Width);

          if (maxWidth <= textWidth.Item2)
          {
            return new FormattedText
            {
              Font = font,
              Text = split[0] + Environment.NewLine + split[1],
              MaximumWidth = (int)Math.Ceiling(maxWidth),
              MaximumHeight = 2f * lineHeight,
              Alignment = FormattedTextAlignment.Center,
              Wrap = FormattedTextWrapMode.Word,
              Trimming = FormattedTextTrimming.WordEllipsis,
            };
          }
        }

        return new FormattedText
        {
          Font = font,
          Text = text,
          MaximumWidth = textWidth.Item2,
          MaximumHeight = 2f * lineHeight,
          Alignment = FormattedTextAlignment.Center,
          Wrap = FormattedTextWrapMode.Word,
          Trimming = FormattedTextTrimming.WordEllipsis,
        };
      }

      private FormattedText ResolveText1(string text, Font font)
      {
        return new FormattedText
        {
          Font = font,
          Text = text,
          MaximumWidth = this.TextWidth,
          MaximumHeight = Single.PositiveInfinity,
          Alignment = FormattedTextAlignment.Center,
          Wrap = FormattedTextWrapMode.Word,
          Trimming = FormattedTextTrimming.WordEllipsis,
        };
      }

      public Content Content { get; }
      public bool Visible { get; set; }
      public bool Selected { get; set; }
      public ItemFrame Frame { get; set; }
      public float TextWidth { get; }
      public FormattedText Text0 { get; }
      public FormattedText Text1 { get; }

      public Animated<float> UxEdge { get; set; }
    }

    /// <summary>
    /// Marks frames stale and requests a repaint; Layout then runs lazily in the Draw handler.
    /// </summary>
    private void InvalidateLayout()
    {
      _layoutDirty = true;
      Invalidate();
    }

    /// <summary>
    /// Places visible items row by row, left to right, in uniform tiles. A change of chapter ends
    /// the current row, adds a header rule 10 px below the current Y and then leaves a 20 px gap. A
    /// tile wraps when it would pass the right edge, but a row always takes at least one tile. The
    /// control height is then set to cover the last row, so a parent Scrollable can scroll it.
    /// </summary>
    private void Layout()
    {
      if (!_layoutDirty)
        return;

      _layoutDirty = false;

      var textSize = TextSize();
      // All tiles share one size: text width plus padding on both sides, and text height plus icon
      // height plus padding above, between and below. For example, text 96×30 with icon 48 gives a
      // 100×84 tile.
      var itemSize = new Size(
        textSize.Width + Grasshopper2.UI.ContentBrowser.ContentGrid.TilePadding * 2,
        textSize.Height + Grasshopper2.UI.ContentBrowser.ContentGrid.TilePadding * 3 + (int)IconSize);

      int x = 0;
      int y = 0;

      _lines.Clear();
      string prior = string.Empty;
      foreach (var item in VisibleItems)
      {
        if (prior != item.Content.Nomen.Chapter)
        {
          prior = item.Content.Nomen.Chapter;
          if (x > 0)
          {
            y += itemSize.Height + TileSpacing;
            x = 0;
          }

          this._lines.Add((new LineF(0f, y + 10, this.Width, y + 10), prior.ToUpper()));
          y += GroupHeight;
        }

        // With width 200 and tile width 100, the first tile sits at x 0; the next, at 104, would
        // end at 204, so it wraps to a new row.
        if (x > 0 && (x + itemSize.Width > this.Width))
        {
          x = 0;
          y += itemSize.Height + TileSpacing;
        }

        var bounds = new Rectangle(new Point(x, y), itemSize);

        var coIcon = Rectangle.FromCenter(new Point(bounds.MiddleX, bounds.Y + TilePadding + (int)IconSize / 2), new Size((int)IconSize, (int)IconSize));
        var coText = Rectangle.FromSides(bounds.X + Grasshopper2.UI.ContentBrowser.ContentGrid.TilePadding, coIcon.Bottom + TilePadding, bounds.Right - TilePadding, bounds.Bottom - TilePadding);
        item.Frame = new ItemFrame(bounds, coIcon, coText);

        x = bounds.Right + TileSpacing;
      }

      // Adds the height of the last row; with no visible items the height is still one row plus
      // spacing.
      y += itemSize.Height + TileSpacing;
      if (this.Height != y)
        this.Height = y;
    }

    /// <summary>
    /// Largest caption width and height among visible items, rounded up; hidden items do not widen
    /// the tiles.
    /// </summary>
    private Size TextSize()
    {
      float w0 = 0f;
      float h0 = 0f;

      foreach (var item in VisibleItems)
      {
        w0 = Math.Max(w0, item.TextWidth);
        h0 = Math.Max(h0, item.Text0.MaximumHeight);
      }

      return new Size((int)Math.Ceiling(w0), (int)Math.Ceiling(h0));
    }

    #endregion

    #region Drawing

    private void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      // Layout must run before drawing, since the frames and header lines come from it.
      Layout();

      Rectangle limits = new Rectangle(0, 0, this.Width, this.Height);

      if (this.Parent is Scrollable scrollable)
      {
        // Subscribes to the parent's Scroll event only once, so scrolling repaints with the new
        // visible area.
        if (_scrollEventHandled is false)
        {
          _scrollEventHandled = true;
          scrollable.Scroll += (_, __) =>
          {
            Invalidate();
          };
        }

        // Limits become the visible part of the control; if reading the scroll state throws, the
        // whole control is used.
        try { limits = new Rectangle(scrollable.ScrollPosition, scrollable.ClientSize); }
        catch { }
      }

      DrawLines(e.Graphics.ContentContext, limits);

      foreach (var item in VisibleItems)
      {
        float edge = e.Graphics.ContentContext.Animate(item.UxEdge);
        DrawItem(e.Graphics.ContentContext, item, edge, limits);
      }

      e.Graphics.Content.DrawInsideShadow(
        new RectangleF(-1f, 0, this.Width + 1, this.Height),
        ShadowEdge.Left,
        ShadowSize.Long);
    }

    /// <summary>
    /// Draws each chapter title centred on its rule, with the rule split around it and 5 px gaps at
    /// the title and at both ends. Because rules are in increasing Y, those above the view are
    /// skipped and the loop stops at the first one below it; the 10 px margin keeps titles that
    /// straddle an edge.
    /// </summary>
    private void DrawLines(Context context, Rectangle limits)
    {
      var fBg = OsColours.WindowBackground;

      var cText = fBg.MoveTo(SystemColors.ControlText, 0.6f, true);
      var lText = OsFonts.Label();

      foreach (var set in _lines)
      {
        var line = set.Line;
        string text = set.Title;

        if (line.Y0 < limits.Top - 10)
          continue;

        if (line.Y0 > limits.Bottom + 10)
          break;

        var size = lText.MeasureString(text);

        float x0 = line.X0 + 5f;
        float x1 = (line.X0 + line.X1) / 2f - size.Width / 2f - 5f;
        float x2 = (line.X0 + line.X1) / 2f + size.Width / 2f + 5f;
        float x3 = line.X1 - 5f;

        context.Graphics.DrawLine(cText, x0, line.Y0, x1, line.Y0);
        context.Graphics.DrawLine(cText, x2, line.Y0, x3, line.Y0);

        context.Graphics.DrawText(lText, cText, line.PointAt(0.5f).Move(-size.Width / 2f, -size.Height / 2f), text);
      }
    }

    /// <summary>
    /// Selected tiles get a filled rounded highlight and the highlight text colour, and the icon is
    /// given the background colour it sits on. The caption starts at the text area's centre minus
    /// half of TextWidth, and a hover outline is stroked with alpha equal to the animated edge
    /// value when it is above 0.
    /// </summary>
    private void DrawItem(Context context, Item item, float edge, Rectangle limits)
    {
      // no draw if completely outside.
      if (!item.Frame.Outline.Intersects(limits))
        return;

      var fBg = OsColours.WindowBackground;

      var cBg = fBg;
      var cText = fBg.MoveTo(SystemColors.ControlText, 0.6f, true);

      if (item.Selected)
      {
        cBg = SystemColors.Highlight;
        cText = SystemColors.HighlightText;

        using (var path = item.Frame.Outline.ToRoundedRectangle(2))
          context.Graphics.FillPath(cBg, path);
      }

      var iContext = new IconContext(context, item.Frame.Icon, cBg);
      item.Content.Icon.Draw(iContext);

      item.Text0.ForegroundBrush = new SolidBrush(cText);
      var point = new PointF(
        item.Frame.Text.MiddleX - item.TextWidth / 2f,
        item.Frame.Text.Y);
      context.Graphics.DrawText(item.Text0, point);

      if (edge > 0f)
      {
        using (var path = item.Frame.Outline.ToRoundedRectangle(2))
          context.Graphics.DrawPath(cText.WithA(edge), path);
      }
    }

    /// <summary>
    /// Guards the one-time Scroll subscription made in DrawHandler.
    /// </summary>
    private bool _scrollEventHandled = false;

    #endregion
  }
}
