/*
 * Lays out and paints one panel of a tabbed toolbar: the visible items of a composition section in
 * a grid of icon cells, with a title bar below. LayoutItems rebuilds the item list from the
 * section and then stacks it into rows and columns, after which Bounds holds the panel size. Item
 * bounds stay relative to the panel's top-left, and ItemAt and the drawing methods shift them by
 * Bounds. The column queries and RemoveColumn let a container drop low-ranked columns when space
 * runs short, and NameChanged reports each new translation of the display name.
 */
using System;
using System.Collections.Generic;

using Eto.Drawing;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.TabbedPanel
{
  /// <summary>
  /// The content for a single panel.
  /// </summary>
  public sealed class TabPanel
  {
    private readonly List<TabItem> _items = new List<TabItem>();

    public TabPanel(CompositionSection section)
    {
      Section = section ?? throw new ArgumentNullException(nameof(section));

      // One row until changed; zero rows makes CreateItems produce nothing.
      Rows = 1;

      DisplayName = section.Name;
      // Starting at English means no lookup is made when the primary language is English, and
      // DisplayName stays the section name.
      DisplayLanguage = Localisation.Language.English;
      UpdateLocalisedName(Settings.PrimaryUiLanguage);
    }

    internal event EventHandler NameChanged;

    public CompositionSection Section { get; }

    private void UpdateLocalisedName(Localisation.Language language)
    {
      if (language == DisplayLanguage) { return; }
      DisplayLanguage = language;
      // The callback, not this method, sets DisplayName and raises NameChanged; DisplayLanguage is
      // set first, so repeated calls for the same language do nothing.
      Localisation.Translation.TranslateAndAssign(Section.Name, language, n =>
      {
        DisplayName = n;
        if (NameChanged is not null) { NameChanged.Invoke(this, new EventArgs()); }
      });
    }

    internal string? DisplayName { get; set; }

    private Localisation.Language DisplayLanguage { get; set; }

    /// <summary>
    /// Gets or sets the number of rows in the panel.
    /// If <see cref="Rows"/> is zero, the panel is empty.
    /// </summary>
    public int Rows { get; set; }

    /// <summary>
    /// Gets or sets the bounds of the panel in control space.
    /// </summary>
    public RectangleF Bounds { get; set; }

    /// <summary>
    /// Gets the panel's title bar bounds in control space.
    /// </summary>
    public RectangleF BarBounds => new(Bounds.Left, Bounds.Bottom - Layout.PanelBar, Bounds.Width, Layout.PanelBar);

    /// <summary>
    /// Update the item bounds.
    /// </summary>
    public void LayoutItems()
    {
      // Order matters: StackItems only positions the list that CreateItems builds.
      CreateItems();
      StackItems();
    }

    private void CreateItems()
    {
      _items.Clear();
      if (Rows == 0) { return; }

      bool showObscure = Settings.ShowObscure;
      foreach (CompositionSlot slot in Section.Slots)
      {
        foreach (CompositionItem item in slot.Items)
        {
          if (!item.Visible) { continue; }
          // Obscure items are dropped unless the ShowObscure setting is on; the rest keep section
          // and slot order.
          if (item.Nomen.Rank == Rank.Obscure && !showObscure) { continue; }

          _items.Add(new TabItem(item, default));
        }
      }
    }

    private void StackItems()
    {
      if (Rows == 0 || _items.Count == 0)
      {
        // With nothing to stack, the panel is just wide enough for its name plus 10.
        float width = StandardFonts.Sans().MeasureString(Section.Name).Width + 10;
        int height = Layout.HeightOfPanel(Rows);
        Bounds = new RectangleF(Bounds.Left, Bounds.Top, width, height);
        return;
      }

      float x = Layout.ItemGap;
      float y = Layout.ItemGap;
      int row = 0;
      int col = 0;
      void NextSlot()
      {
        // A slot change adds an extra gap. If the previous column filled up, NextCell has already
        // advanced x and col, so only the gap is added. Otherwise x and col move past the partly
        // filled column as well.
        if (row == 0) { x += Layout.ItemGap; } else { x += Layout.ItemSize + Layout.ItemGap + Layout.ItemGap; col++; }
        y = Layout.ItemGap;
        row = 0;
      }
      void NextCell()
      {
        row++;
        if (row < Rows)
        {
          y += Layout.ItemSize + Layout.ItemGap;
          return;
        }

        // Next col of cells.
        row = 0;
        col++;
        x += Layout.ItemSize + Layout.ItemGap;
        y = Layout.ItemGap;
      }
      void PlaceItem(TabItem item)
      {
        item.Row = row;
        item.Column = col;
        item.Bounds = new RectangleF(x, y, Layout.ItemSize, Layout.ItemSize);
      }

      // Example with Rows 2 and item slots 0,0,0,1: the first three fill column 0 rows 0 and 1,
      // then column 1 row 0. The fourth changes slot while row is 1, so NextSlot skips to column 2
      // with one extra gap.
      int slot = 0;
      bool first = true;
      foreach (var item in _items)
      {
        int s = item.Content.Nomen.Slot;
        // The first item sets the starting slot without adding a gap.
        if (first)
        {
          first = false;
        }
        else if (s != slot)
        {
          NextSlot();
        }
        slot = s;
        PlaceItem(item);
        NextCell();
      }

      AdaptBounds();
    }

    private void AdaptBounds()
    {
      var left = Bounds.Left;
      var top = Bounds.Top;
      float width = 50;
      int height = Layout.HeightOfPanel(Rows);

      if (_items.Count > 0 && Rows > 0)
      {
        // Width ends one gap past the right edge of the last placed item, which sits in the
        // rightmost column; Left and Top are kept.
        width = _items.Last().Bounds.Right + Layout.ItemGap;
      }

      Bounds = new RectangleF(left, top, width, height);
    }

    internal IEnumerable<TabItem> Items
    {
      get
      {
        for (int i = 0; i < _items.Count; i++) { yield return _items[i]; }
      }
    }

    internal IEnumerable<TabItem[]> Columns
    {
      get
      {
        // Yields each run of consecutive items that share a Column number as one array, in layout
        // order.
        if (Rows == 0) { yield break; }
        var col = new List<TabItem>(Rows);
        int column = _items[0].Column;
        foreach (var item in _items)
        {
          if (item.Column == column) { col.Add(item); continue; }
          if (col.Count > 0) { yield return col.ToArray(); }
          col.Clear();
          col.Add(item);
          column = item.Column;
        }

        if (col.Count > 0) { yield return col.ToArray(); }
      }
    }

    /// <summary>
    /// Gets the number of columns in this panel.
    /// </summary>
    internal int ColumnCount
    {
      get
      {
        if (Rows == 0) { return 0; }
        if (_items.Count == 0) { return 0; }
        return _items.Last().Column + 1;
      }
    }

    /// <summary>
    /// Gets the index of the least relevant column.
    /// </summary>
    internal (int column, int sum) LeastRelevantColumn
    {
      get
      {
        // Sums the integer Rank values per column and returns the column with the lowest sum; the
        // less-than-or-equal test hands ties to the later column. With no columns the index stays
        // -1.
        if (Rows == 0) { return (-1, 0); }
        int index = -1;
        int sum = int.MaxValue;
        foreach (var col in Columns)
        {
          int s = 0;
          foreach (var item in col) { s += (int)item.Content.Nomen.Rank; }
          if (s <= sum)
          {
            index = col[0].Column;
            sum = s;
          }
        }
        return (index, sum);
      }
    }

    internal bool RemoveColumn(int index)
    {
      int before = _items.Count;
      // Walks backwards so RemoveAt does not shift items that have not been checked yet.
      for (int i = _items.Count - 1; i >= 0; i--)
      {
        var item = _items[i];
        if (item.Column != index) { continue; }
        _items.RemoveAt(i);
      }
      int after = _items.Count;
      if (before == after) { return false; }
      // Restacking renumbers the columns and recomputes Bounds. CreateItems is not called, so
      // removed items stay out until the next LayoutItems.
      StackItems();
      return true;
    }

    /// <summary>
    /// Find the item whose bounds contain the given point.
    /// </summary>
    /// <param name="point">Point to test in control space.</param>
    /// <returns>Item or null</returns>
    internal TabItem? ItemAt(PointF point)
    {
      // Item bounds are panel-relative, so the point is shifted into the same space.
      point = point.Move(-Bounds.X, -Bounds.Y);
      foreach (TabItem item in _items)
      {
        // This is the same AdjustSides(2) area that DrawItems paints for the selected item, so the
        // hit area matches the highlight.
        var area = item.Bounds.AdjustSides(2);
        if (!area.Contains(point, 0)) { continue; }
        return item;
      }
      return null;
    }

    public static Font PanelFont => StandardFonts.Sans();

    internal void Draw(Context context, TabItem? selectedItem)
    {
      DrawSlab(context);
      DrawSlots(context);
      DrawItems(context, selectedItem);
    }

    private void DrawSlab(Context context)
    {
      var g = context.Graphics;
      using (var path = Bounds.ToRoundedRectangle(Layout.TabRadius))
      {
        g.DrawPath(SlabColour, path);
      }
      using (var path = Bounds.RoundedBottomPath(new CornerRadii(0, Layout.TabRadius, 0, Layout.TabRadius), Layout.PanelBar))
      {
        g.FillPath(SlabColour, path);
      }

      // Checked on every paint, so a change of Settings.PrimaryUiLanguage takes effect at the next
      // draw.
      UpdateLocalisedName(Settings.PrimaryUiLanguage);
      using var brush = new SolidBrush(SlabTextColour);
      g.DrawText(PanelFont, brush, BarBounds.AdjustSides(-2, -1, -2, 10), DisplayName, FormattedTextWrapMode.None, FormattedTextAlignment.Center, FormattedTextTrimming.CharacterEllipsis);
    }

    /// <summary>
    /// Gray7 on a dark window background, Gray9 otherwise; the slab text stays Gray0 either way.
    /// </summary>
    internal static Color SlabColour => OsColours.WindowBackground.IsDarkBackground() ? OpenColor.Gray7 : OpenColor.Gray9;
    internal static Color SlabTextColour => OpenColor.Gray0;

    private void DrawSlots(Context context)
    {
      var g = context.Graphics;
      int slot = 0;
      int column = 0;
      using (var pen = new Pen(SystemColors.ControlText.WithA(0.1f), 1))
      {
        foreach (var item in _items)
        {
          int s = item.Content.Nomen.Slot;
          // Column 0 resets tracking. After that, a line is drawn only at the first item of each
          // new column whose slot differs from the previous column's slot.
          if (item.Column == 0)
          {
            column = 0;
            slot = s;
          }
          else if (item.Column != column)
          {
            if (s != slot)
            {
              // The line sits one gap left of the item, shifted into control space, and stops 2
              // units short of the top and of the title bar.
              float x = item.Bounds.Left - Layout.ItemGap;
              x += Bounds.Left;
              g.DrawLine(pen, x, Bounds.Top + 2, x, Bounds.Bottom - Layout.PanelBar - 2);
            }
            slot = s;
            column = item.Column;
          }
        }
      }
    }

    private void DrawItems(Context context, TabItem? selectedItem)
    {
      var g = context.Graphics;
      foreach (var item in _items)
      {
        var bounds = item.Bounds;
        bounds = bounds.Move(Bounds.X, Bounds.Y);

        var colour = OsColours.WindowBackground;
        if (item == selectedItem)
        {
          // The selection colour also becomes the icon's background through IconContext.
          colour = OpenColor.Blue2;
          var area = bounds.AdjustSides(2);
          g.FillRectangle(colour, area);
          g.DrawRectangle(OpenColor.Blue8, area);
        }
        {
          var icon = item.Content.Icon;
          if (icon is not null)
          {
            var dropShadow = item.Content.IconDropShadow;
            if (dropShadow is not null)
            {
              // The drop shadow is drawn before the icon, offset one unit down.
              context.Graphics.DrawImage(dropShadow, bounds.AdjustSides(3).Move(0, 1));
            }
            var iconContext = new UI.Icon.IconContext(context, bounds, colour);
            icon.Draw(iconContext);
          }
        }
      }
    }
  }
}
