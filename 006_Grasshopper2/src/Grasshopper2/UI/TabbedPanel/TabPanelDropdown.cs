/*
 * Shows a panel's contents in a borderless, non-activating topmost window placed just below that
 * panel, and keeps the row of panels laid out and trimmed to width. TabPanelDropdown sizes itself
 * from its content, then fits its position onto the working area of the screen under the anchor,
 * flipping above the panel when there is no room below. TabPanels holds the panels in order,
 * places them side by side and forwards their NameChanged events. It also removes low-ranked
 * columns one at a time until the row fits a width limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Extensions;
using Point = Eto.Drawing.Point;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.TabbedPanel
{
  /// <summary>
  /// A borderless floating panel content that is displayed below a dropdown panel.
  /// </summary>
  internal sealed class TabPanelDropdown : Form
  {
    /// <summary>
    /// Client size recorded at construction and used for every fit.
    /// </summary>
    private Size _size;

    /// <summary>
    /// Cached working area and bounds of the last screen found; reused while the anchor stays
    /// inside that screen.
    /// </summary>
    private RectangleF _area;
    private RectangleF _screen;
    private bool _hasScreen;

    public TabPanelDropdown(TabControl control, TabPanel panel)
    {
      Panel = panel;
      Padding = 0;

      Topmost = true;
      CanFocus = false;
      Resizable = false;
      Minimizable = false;
      Maximizable = false;
      ShowActivated = false;
      ShowInTaskbar = false;
      WindowStyle = WindowStyle.None;

      // Create content after the windows style so it gets a correct read on client size.
      var content = new DropDownContent(control, panel);
      base.ClientSize = content.ClientSize;
      _size = content.ClientSize;
      Content = content;

      // Initial location.
      var topLeft = control.PointToScreen(panel.Bounds.BottomLeft).ToPoint().Move(0, 2);
      var bottomLeft = control.PointToScreen(panel.Bounds.TopLeft).ToPoint();
      SuggestLocation(topLeft, bottomLeft);
    }

    /// <summary>
    /// Gets the panel relevant to this dropdown.
    /// </summary>
    public TabPanel Panel { get; }

    /// <summary>
    /// Position the dropdown so it fits inside the working area of the screen.
    /// </summary>
    public void SuggestLocation(Point bottomLeft, Point topLeft)
    {
      var p = FitToScreen(bottomLeft, topLeft, _size);
      // Assigns only when the position differs, so repeated suggestions leave Location untouched.
      if (Location != p) { Location = p; }
    }

    private Point FitToScreen(Point bottomLeft, Point topLeft, Size size)
    {
      var area = WorkingAreaFor(bottomLeft);
      // With no screen for the anchor, the first point is returned unchanged.
      if (!area.HasValue) { return bottomLeft; }
      var workingArea = area.Value;

      int x = bottomLeft.X;
      int y = bottomLeft.Y;
      // Right overflow is pulled in first and the left edge is applied after, so a window wider
      // than the area sits at the area's left edge.
      if (x > workingArea.Right - size.Width) { x = (int)workingArea.Right - size.Width; }
      if (x < workingArea.Left) { x = (int)workingArea.Left; }

      if (y > workingArea.Bottom - size.Height)
      {
        // Below overflows, so try above the panel with a 2-unit gap. With working area top 0 and
        // bottom 1000, height 300, anchor y 800 and panel top 760, y becomes 458. If even that is
        // above the top, the window is aligned to the bottom instead.
        int above = topLeft.Y - size.Height - 2;
        y = above >= workingArea.Top ? above : (int)workingArea.Bottom - size.Height;
      }
      if (y < workingArea.Top) { y = (int)workingArea.Top; }

      return new Point(x, y);
    }

    private RectangleF? WorkingAreaFor(Point anchor)
    {
      if (_hasScreen && _screen.Contains(anchor)) { return _area; }
      var screen = global::Eto.Forms.Screen.FromPoint(anchor);
      if (screen is null) { _hasScreen = false; return null; }
      _screen = screen.Bounds;
      _area = screen.WorkingArea;
      _hasScreen = true;
      return _area;
    }
  }

  /// <summary>
  /// A row of panels laid out side by side.
  /// </summary>
  public sealed class TabPanels
  {
    public bool IsEmpty => _panels.Count == 0;

    internal void AddPanel(TabPanel panel)
    {
      if (panel is null) { throw new ArgumentNullException(nameof(panel)); }
      _panels.Add(panel);
      // Clear detaches this handler, so cleared panels stop reporting through this row.
      panel.NameChanged += PanelNameChangedHandler;
    }

    internal void Clear()
    {
      foreach (TabPanel panel in _panels)
      {
        panel.NameChanged -= PanelNameChangedHandler;
      }
      _panels.Clear();
    }

    private void PanelNameChangedHandler(object? sender, EventArgs e)
    {
      if (NameChanged is not null) { NameChanged.Invoke(sender, e); }
    }

    internal event EventHandler? NameChanged;

    public void StackPanels(PointF anchor)
    {
      float x = anchor.X;
      float y = anchor.Y;

      for (int i = 0; i < _panels.Count; i++)
      {
        var bounds = _panels[i].Bounds;
        bounds.X = x;
        bounds.Y = y;

        _panels[i].Bounds = bounds;
        // The value of the assignment, the panel's right edge plus PanelGap, becomes the next
        // panel's left; all panels share the anchor's Y.
        x = (bounds.Right += Layout.PanelGap);
      }
    }

    public bool ShrinkPanels(float limit)
    {
      // Limits smaller than one item are ignored. Otherwise columns go one at a time until
      // TotalWidth fits or no panel has a column to spare; the result says whether anything was
      // removed.
      if (limit < Layout.ItemSize) { return false; }
      bool pruned = false;
      while (TotalWidth > limit)
      {
        if (!RemoveColumn()) { break; }
        pruned = true;
      }
      return pruned;
    }

    private bool RemoveColumn()
    {
      int pi = -1;
      int ci = -1;
      var sum = int.MaxValue;
      int cc = 0;

      // Find the least relevant column
      for (int i = 0; i < _panels.Count; i++)
      {
        var panel = _panels[i];
        // Panels with one column or fewer are never trimmed. The lowest rank sum wins; on an equal
        // sum, a panel with strictly more columns takes over, otherwise the earlier panel keeps
        // it.
        if (panel.ColumnCount <= 1) { continue; }
        (int column, int least) = panel.LeastRelevantColumn;
        if (least == sum && panel.ColumnCount > cc)
        {
          pi = i;
          ci = column;
          sum = least;
          cc = panel.ColumnCount;
        }
        else if (least < sum)
        {
          pi = i;
          ci = column;
          sum = least;
          cc = panel.ColumnCount;
        }
      }
      if (pi < 0) { return false; }
      if (ci < 0) { return false; }

      return _panels[pi].RemoveColumn(ci);
    }

    public float TotalWidth
    {
      get
      {
        float total = 0;
        foreach (var panel in _panels)
        {
          total += panel.Bounds.Width;
        }
        // One gap per panel plus one more: widths 100 and 80 with a gap of 4 give 192.
        total += _panels.Count * Layout.PanelGap + Layout.PanelGap;
        return total;
      }
    }

    private readonly List<TabPanel> _panels = new List<TabPanel>();

    public IEnumerable<TabPanel> LeftToRight
    {
      get
      {
        // Enumerates a snapshot, so the list may change while callers iterate.
        var panels = _panels.ToArray();
        for (int i = 0; i < panels.Length; i++) { yield return panels[i]; }
      }
    }

    public IEnumerable<TabPanel> RightToLeft
    {
      get
      {
        var panels = _panels.ToArray();
        for (int i = panels.Length - 1; i >= 0; i--) { yield return panels[i]; }
      }
    }

    public void DrawAll(Context context, TabItem? selectedItem)
    {
      var panels = _panels.ToArray();
      foreach (var panel in panels) { panel.Draw(context, selectedItem); }
    }
  }
}
