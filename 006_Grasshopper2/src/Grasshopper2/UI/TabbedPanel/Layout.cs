/*
 * Holds the ribbon's sizing constants, loading each adjustable one from the "ribbon" settings file
 * with a built-in default. Each setter ignores an unchanged value. Otherwise it updates the field,
 * saves the value back to the file and raises LayoutConstantsChanged so listeners can lay out
 * again. HeightOfPanel and HeightOfControl combine the current values into pixel heights for a
 * given number of item rows.
 */
using System;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.TabbedPanel
{

  /// <summary>
  /// Container for constants.
  /// </summary>
  public static class Layout
  {
    #region private members

    private static readonly SettingsFile _ribbon = SettingsFile.InDefaultFolder("ribbon");

    /// <summary>
    /// The default radius reuses TabRaising; being a const, it is usable here even though it is
    /// declared further down.
    /// </summary>
    private static int _tabRadius = _ribbon.Get(nameof(TabRadius), TabRaising);
    private static int _tabColour = _ribbon.Get(nameof(TabColour), 3);
    private static int _tabPadding = _ribbon.Get(nameof(TabPadding), 6);
    private static int _tabHeight = _ribbon.Get(nameof(TabHeight), 26);
    private static int _tabOverlap = _ribbon.Get(nameof(TabOverlap), 2);

    private static int _itemSize = _ribbon.Get(nameof(ItemSize), 24);
    private static int _itemGap = _ribbon.Get(nameof(ItemGap), 4);

    private static int _panelGap = _ribbon.Get(nameof(PanelGap), 4);
    private static int _panelBar = _ribbon.Get(nameof(PanelBar), 16);
    private static int _sizingBar = _ribbon.Get(nameof(SizingBar), 12);
    #endregion

    #region public members
    public const int TabRaising = 2; //Width of tab shoulders when raised
    public const int TabGroupWidth = 40;

    public static int TabRadius
    {
      get => _tabRadius; //Corner radii
      set
      {
        if (value != _tabRadius)
        {
          _tabRadius = value;
          _ribbon.Set(nameof(TabRadius),value);
          OnChanged();
        }
      }
    }

    public static int TabColour
    {
      get => _tabColour;
      set
      {
        if (value != _tabColour)
        {
          _tabColour = value;
          _ribbon.Set(nameof(TabColour),value);
          OnChanged();
        }
      }
    }

    public static int TabPadding
    {
      get => _tabPadding;
      set
      {
        if (value != _tabPadding)
        {
          _tabPadding = value;
          _ribbon.Set(nameof(TabPadding),value);
          OnChanged();
        }
      }
    }

    public static int TabHeight
    {
      get => _tabHeight;
      set
      {
        if (value != _tabHeight)
        {
          _tabHeight = value;
          _ribbon.Set(nameof(TabHeight),value);
          OnChanged();
        }
      }
    }

    public static int TabOverlap
    {
      get => _tabOverlap;
      set
      {
        if (value != _tabOverlap)
        {
          _tabOverlap = value;
          _ribbon.Set(nameof(TabOverlap),value);
          OnChanged();
        }
      }
    }

    /// <summary>
    /// With the default values this is 26 - 2 = 24.
    /// </summary>
    public static int GapHeight => TabHeight - TabOverlap;

    public static int ItemSize
    {
      get => _itemSize;
      set
      {
        if (value != _itemSize)
        {
          _itemSize = value;
          _ribbon.Set(nameof(ItemSize),value);
          OnChanged();
        }
      }
    }

    public static int ItemGap
    {
      get => _itemGap;
      set
      {
        if (value != _itemGap)
        {
          _itemGap = value;
          _ribbon.Set(nameof(ItemGap),value);
          OnChanged();
        }
      }
    }

    public static int PanelGap
    {
      get => _panelGap;
      set
      {
        if (value != _panelGap)
        {
          _panelGap = value;
          _ribbon.Set(nameof(PanelGap),value);
          OnChanged();
        }
      }
    }

    public static int PanelBar
    {
      get => _panelBar;
      set
      {
        if (value != _panelBar)
        {
          _panelBar = value;
          _ribbon.Set(nameof(PanelBar),value);
          OnChanged();
        }
      }
    }

    public static int SizingBar
    {
      get => _sizingBar;
      set
      {
        if (value != _sizingBar)
        {
          _sizingBar = value;
          _ribbon.Set(nameof(SizingBar),value);
          OnChanged();
        }
      }
    }

    /// <summary>
    /// Adds the tab strip, sizing bar, one item gap and a pixel to the panel height; with defaults
    /// and 2 rows, 76 + 26 + 12 + 4 + 1 = 119.
    /// </summary>
    public static int HeightOfControl(int rows)
    {
      return
        HeightOfPanel(rows)+
        TabHeight+
        SizingBar+
        ItemGap+
        1;

    }

    /// <summary>
    /// Zero or negative rows give just the bar height; with defaults and 2 rows, 4 + 2 * (4 + 24) +
    /// 16 = 76.
    /// </summary>
    public static int HeightOfPanel(int rows)
    {
      if (rows <= 0)
        return PanelBar;

      return
        ItemGap+
        rows*(ItemGap+ItemSize)+PanelBar;
    }

    public static event EventHandler LayoutConstantsChanged;

    /// <summary>
    /// Raised with a null sender because the class is static, and raised by every setter whose
    /// value actually changed.
    /// </summary>
    private static void OnChanged()
    {
      LayoutConstantsChanged?.Invoke(null,EventArgs.Empty);
    }

    #endregion
  }

}
