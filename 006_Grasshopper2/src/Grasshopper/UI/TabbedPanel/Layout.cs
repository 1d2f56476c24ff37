/*
 * Holds the ribbon's layout measurements as static properties, each backed by a field read from
 * the "ribbon" settings file once, when the class is first used. Every setter follows the same
 * pattern: it ignores an unchanged value, stores the new value in its field, writes it back to the
 * settings file under the same key, then raises LayoutConstantsChanged. GapHeight, HeightOfPanel
 * and HeightOfControl are computed from the current values on each call, so they always follow the
 * latest settings.
 */
using Grasshopper.UI.TabbedPanel;

namespace Grasshopper.UI.TabbedPanel
{
  public static class Layout
  {
    static readonly SettingsFile _ribbon = SettingsFile.InDefaultFolder("ribbon");

    static int _tabRadius = _ribbon.Get("TabRadius", 2);
    static int _tabColour = _ribbon.Get("TabColour", 3);
    static int _tabPadding = _ribbon.Get("TabPadding", 6);
    static int _tabHeight = _ribbon.Get("TabHeight", 26);
    static int _tabOverlap = _ribbon.Get("TabOverlap", 2);

    static int _itemSize = _ribbon.Get("ItemSize", 24);
    static int _itemGap = _ribbon.Get("ItemGap", 4);
    static int _panelGap = _ribbon.Get("PanelGap", 4);
    static int _panelBar = _ribbon.Get("PanelBar", 16);
    static int _sizingBar = _ribbon.Get("SizingBar", 12);

    /// <summary>
    /// Raised with a null sender and empty arguments after any setter changes a value; handlers
    /// must read the properties again to see what changed.
    /// </summary>
    public static event System.EventHandler LayoutConstantsChanged;
    static void OnChanged() => LayoutConstantsChanged?.Invoke(null, System.EventArgs.Empty);

    public const int TabRaising = 2;

    public static int TabRadius
    {
      get => _tabRadius;
      set
      {
        // Returning early on an equal value avoids a redundant settings write and a spurious
        // change event.
        if (value == _tabRadius)
          return;

        _tabRadius = value;
        _ribbon.Set("TabRadius", value);
        OnChanged();
      }
    }

    public static int TabColour
    {
      get => _tabColour;
      set
      {
        if (value == _tabColour)
          return;

        _tabColour = value;
        _ribbon.Set("TabColour", value);
        OnChanged();
      }
    }

    public static int TabPadding
    {
      get => _tabPadding;
      set
      {
        if (value == _tabPadding)
          return;

        _tabPadding = value;
        _ribbon.Set("TabPadding", value);
        OnChanged();
      }
    }

    public static int TabHeight
    {
      get => _tabHeight;
      set
      {
        if (value == _tabHeight)
          return;

        _tabHeight = value;
        _ribbon.Set("TabHeight", value);
        OnChanged();
      }
    }

    public static int TabOverlap
    {
      get => _tabOverlap;
      set
      {
        if (value == _tabOverlap)
          return;

        _tabOverlap = value;
        _ribbon.Set("TabOverlap", value);
        OnChanged();
      }
    }

    /// <summary>
    /// Not stored, so it tracks both inputs; with the defaults it is 26 - 2 = 24.
    /// </summary>
    public static int GapHeight => TabHeight - TabOverlap;

    public const int TabGroupWidth = 40;

    public static int ItemSize
    {
      get => _itemSize;
      set
      {
        if (value == _itemSize)
          return;

        _itemSize = value;
        _ribbon.Set("ItemSize", value);
        OnChanged();
      }
    }

    public static int ItemGap
    {
      get => _itemGap;
      set
      {
        if (value == _itemGap)
          return;

        _itemGap = value;
        _ribbon.Set("ItemGap", value);
        OnChanged();
      }
    }

    public static int PanelGap
    {
      get => _panelGap;
      set
      {
        if (value == _panelGap)
          return;

        _panelGap = value;
        _ribbon.Set("PanelGap", value);
        OnChanged();
      }
    }

    public static int PanelBar
    {
      get => _panelBar;
      set
      {
        if (value == _panelBar)
          return;

        _panelBar = value;
        _ribbon.Set("PanelBar", value);
        OnChanged();
      }
    }

    public static int SizingBar
    {
      get => _sizingBar;
      set
      {
        if (value == _sizingBar)
          return;

        _sizingBar = value;
        _ribbon.Set("SizingBar", value);
        OnChanged();
      }
    }

    /// <summary>
    /// Adds the tab strip, sizing bar, one item gap and one extra pixel to the panel height; with
    /// the defaults and 2 rows this gives 76 + 26 + 12 + 4 + 1 = 119.
    /// </summary>
    public static int HeightOfControl(int rows)
    {
      return HeightOfPanel(rows) + TabHeight + SizingBar + ItemGap + 1;
    }
    public static int HeightOfPanel(int rows)
    {
      // Zero or negative rows collapse to just the panel bar (16 by default). Otherwise each row
      // adds an item plus its gap, with one leading gap; 2 rows give 4 + 2 * (4 + 24) + 16 = 76.
      if (rows <= 0)
        return PanelBar;
      else
        return ItemGap + rows * (ItemGap + ItemSize) + PanelBar;
    }
  }
}
