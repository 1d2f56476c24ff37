/*
 * Manages a tab strip whose tabs can belong to named groups that are shown or hidden together.
 * Every added tab is remembered in registration order, but only ungrouped tabs appear at once.
 * ToggleTabGroup rebuilds the visible strip from that list whenever a group's state changes,
 * keeping the previous selection. Tabs carry normal and highlighted icons fetched from the active
 * theme, and HighlightTab swaps between them by the tab's current position.
 */
using Eto.Drawing;
using Rhino.UI;
using RhinoCodeEditor.Themes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RhinoCodeEditor.Controls
{
  internal class TabTray : BaseTabControl, IThemeable
  {
    #region fields..

    private readonly List<Tab> _tabs = new();
    /// <summary>
    /// Last requested on or off state per group name; groups never toggled count as off.
    /// </summary>
    private readonly Dictionary<string, bool> _groupStates = new();

    #endregion fields..

    #region methods..

    public TabTray() : base(true, false, false, false)
    {
      SelectedItemIndex = 0;
    }

    protected virtual void AddTab(Tab tab)
    {
      _tabs.Add(tab);

      if (tab.HasGroup is false)
        Add(tab);
    }

    public void ToggleTabGroup(string group, bool state)
    {
      // Returns early only when the group was toggled before to the same state.
      if (_groupStates.TryGetValue(group, out bool wasSet) && state == wasSet)
        return;

      _groupStates[group] = state;
      var prevItem = SelectedItem;
      // Rebuilds from scratch in registration order: ungrouped tabs, this group's tabs when turned
      // on, and tabs of other groups whose stored state is on.
      Clear();

      foreach (var tab in _tabs)
      {
        if (tab.HasGroup)
        {
          if (tab.Group == group)
          {
            if (state) Add(tab);
          }
          else if (_groupStates.TryGetValue(tab.Group, out bool status) && status)
            Add(tab);
        }
        else Add(tab);
      }

      SelectedItem = prevItem;
      Invalidate();
    }

    public virtual void HighlightTab(int index, bool highlight)
    {
      // The index counts the tabs now shown. An out-of-range index changes nothing but still
      // repaints.
      if (Items.ElementAtOrDefault(index) is Tab tab)
        tab.Highlighted = highlight;
      Invalidate();
    }

    public virtual void UpdateTheme()
    {
      foreach (var item in Items.OfType<Tab>())
        item.UpdateTheme();

      foreach (var tab in _tabs)
        tab.UpdateTheme();
    }

    #endregion methods..

    #region properties..

    public event EventHandler CompactChanged;

    public bool Compact
    {
      get => Visible is false;
      set
      {
        // Compact is the inverse of Visible, so a change happens only when they are equal: a
        // visible tray set to Compact = true hides and raises CompactChanged.
        if (Visible == value)
        {
          Visible = !value;
          CompactChanged?.Invoke(this, new EventArgs());
        }
      }
    }

    #endregion properties..

    #region Tab class

    protected class Tab : BaseTabControlItem, IThemeable
    {
      #region fields..

      protected Icon m_icon;
      protected Icon m_highIcon;
      protected bool m_isHigh;
      private readonly string _iconId;

      #endregion fields..

      #region constructors..

      public Tab(string text, string iconId)
      {
        _iconId = iconId;
        Text = text;
        ToolTip = null;
      }

      #endregion constructors..

      #region methods..

      public virtual void UpdateTheme()
      {
        var theme = ThemeRegistry.ActiveTheme;
        var iconSize = theme.GetIconSize(IconSize.Compact);
        var renderSize = GetRenderSize();

        // A render width within the compact icon width uses compact icons as they are, while a
        // larger one asks for icons at the render size. A failed lookup keeps the previous icon.
        if (renderSize.Width <= iconSize.Width)
        {
          if (theme.TryGetIcon(_iconId, out var icon, IconStyle.Default, IconSize.Compact))
            m_icon = icon;

          if (theme.TryGetIcon(_iconId, out icon, IconStyle.Highlighted, IconSize.Compact))
            m_highIcon = icon;
        }
        else
        {
          if (theme.TryGetIcon(_iconId, renderSize, out var icon, IconStyle.Default, IconSize.Compact))
            m_icon = icon;

          if (theme.TryGetIcon(_iconId, renderSize, out icon, IconStyle.Highlighted, IconSize.Compact))
            m_highIcon = icon;
        }

        Image = m_icon;
      }

      protected Size GetRenderSize()
      {
        return BaseTabControl.ImageSize;
      }

      #endregion methods..

      #region properties..

      public bool HasGroup => !string.IsNullOrEmpty(Group);

      public string Group { get; set; } = string.Empty;

      public virtual bool Highlighted
      {
        get => m_isHigh;
        set
        {
          m_isHigh = value;
          Image = m_isHigh ? m_highIcon : m_icon;
        }
      }

      #endregion properties..
    }

    #endregion Tab class
  }
}
