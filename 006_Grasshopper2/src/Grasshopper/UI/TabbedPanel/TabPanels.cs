using System;
using System.Collections.Generic;
using Eto.Drawing;
using JetBrains.Annotations;

namespace Grasshopper.UI.TabbedPanel
{
  /// <summary>
  /// Helper class to encapsulate drawing tab panels.
  /// </summary>
  public sealed class TabPanels
  {
    /// <summary>
    /// Order matters: StackPanels places them left to right in this list order, and
    /// LeftToRight/RightToLeft read it as is.
    /// </summary>
    readonly List<TabPanel> _panels = new List<TabPanel>();

    /// <summary>
    /// Returns true if there are no panels in this arrangement.
    /// </summary>
    public bool IsEmpty => _panels.Count == 0;

    internal void AddPanel([NotNull] TabPanel panel)
    {
      if (panel == null) { throw new ArgumentNullException(nameof(panel)); }
      _panels.Add(panel);
      // Re-raise each panel's rename through this arrangement; Clear unsubscribes so panels
      // dropped from the list no longer forward.
      panel.NameChanged += PanelNameChangedHandler;
    }

    internal void Clear()
    {
      foreach (var panel in _panels) { panel.NameChanged -= PanelNameChangedHandler; }
      _panels.Clear();
    }

    void PanelNameChangedHandler(object sender, EventArgs e)
    {
      NameChanged?.Invoke(sender, e);
    }

    internal event EventHandler NameChanged;

    /// <summary>
    /// Initialises bounds for all panels in this arrangement starting
    /// at the given point, spacing them horizontally from left to right.
    /// </summary>
    public void StackPanels(PointF anchor)
    {
      float advance = anchor.X;
      for (int i = 0; i < _panels.Count; i++)
      {
        var box = _panels[i].Bounds;
        box.X = advance;
        box.Y = anchor.Y;
        _panels[i].Bounds = box;
        // Widens the panel by PanelGap, and the next panel starts at that new right edge.
        advance = box.Right = box.Right + Layout.PanelGap;
      }
    }

    /// <summary>
    /// Shrinks this arrangement until its width is less than <paramref name="limit"/>.
    /// </summary>
    /// <returns>True if any shrink was applied, false otherwise.</returns>
    public bool ShrinkPanels(float limit)
    {
      // Don't bother if the limit is impossible.
      if (limit < Layout.ItemSize) { return false; }
      var result = false;
      // Each pass removes one column and rechecks the width. The loop stops when no panel has more
      // than one column to give up.
      while (TotalWidth > limit)
      {
        if (!RemoveColumn()) { break; }
        result = true;
      }
      return result;
    }

    bool RemoveColumn()
    {
      var iwinner = -1;
      var winner = -1;
      var winnerScore = int.MaxValue;
      var winnerOccupancy = 0;
      for (int i = 0; i < _panels.Count; i++)
      {
        // A panel never loses its last column, so every panel keeps at least one.
        if (_panels[i].ColumnCount <= 1) { continue; }
        var (c, score) = _panels[i].LeastRelevantColumn;
        var tie = score == winnerScore;
        // On equal scores the panel with more columns wins, so the widest panels shrink first.
        // Lowest score wins otherwise.
        if (tie && _panels[i].ColumnCount > winnerOccupancy)
        {
          iwinner = i;
          winner = c;
          winnerScore = score;
          winnerOccupancy = _panels[i].ColumnCount;
        }
        else if (score < winnerScore)
        {
          iwinner = i;
          winner = c;
          winnerScore = score;
          winnerOccupancy = _panels[i].ColumnCount;
        }
      }
      if (iwinner < 0) { return false; }
      // A panel may offer a negative column index, meaning nothing is removable; that also ends
      // the shrinking.
      if (winner < 0) { return false; }
      return _panels[iwinner].RemoveColumn(winner);
    }

    /// <summary>
    /// Calculates the total width of this arrangement of panels,
    /// including the gap at the end of each panel and the start.
    /// This assumes panels are laid out horizontally from left to right.
    /// </summary>
    public float TotalWidth
    {
      get
      {
        var accum = 0f;
        foreach (var panel in _panels) { accum += panel.Bounds.Width; }
        // Accrue a gap after each panel.
        accum += _panels.Count * Layout.PanelGap;
        // Accrue a final gap after all of them.
        accum += Layout.PanelGap;
        return accum;
      }
    }

    /// <summary>
    /// Provides a copy of the panels in this arrangement, ordered from left to right or top to bottom.
    /// </summary>
    public IEnumerable<TabPanel> LeftToRight
    {
      get
      {
        // A snapshot, so the list can change during enumeration without invalidating the iterator.
        var collection = _panels.ToArray();
        for (int i = 0; i < collection.Length; i++) { yield return collection[i]; }
      }
    }

    /// <summary>
    /// Provides a copy of the panels in this arrangement, ordered from right to left or bottom to top.
    /// </summary>
    public IEnumerable<TabPanel> RightToLeft
    {
      get
      {
        var collection = _panels.ToArray();
        for (int i = collection.Length - 1; i >= 0; i--) { yield return collection[i]; }
      }
    }

    /// <summary>
    /// Draws panels onto the control boss.
    /// </summary>
    public void DrawAll(Context context, TabItem selectedItem)
    {
      // Iterates a copy so drawing can add or remove panels without breaking the loop.
      foreach (var panel in _panels.ToArray()) { panel.Draw(context, selectedItem); }
    }
  }
}
