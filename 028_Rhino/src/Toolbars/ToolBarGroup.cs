/*
 * Holds a toolbar group: an ordered list of group items, plus the active item, visibility, the
 * floating state and the id of the dock bar that shows it. Read and Write convert the group to and
 * from a "tool_bar_group" element, with the dock state kept in a "dock_bar_info" child.
 * SynchToolBarItemDisplayStyle goes through each item to its toolbar and copies the toolbar's
 * style into the buttons that follow it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Rhino.UI.XML;

namespace Toolbars
{
  /// <summary>
  /// A toolbar group of a toolbar file: toolbars shown as tabs of one bar, the active one, and whether
  /// the bar shows and floats. Element "tool_bar_group".
  /// </summary>
  class ToolBarGroup : RuiFileItem
  {
    internal const string NodeName = "tool_bar_group";
    readonly List<ToolBarGroupItem> m_items = new List<ToolBarGroupItem>();

    /// <summary>
    /// Used only to look up the dock bar and to carry the id through reading, writing and cloning.
    /// </summary>
    Guid m_dock_bar_id;

    /// <summary>
    /// The id of one group item; Write leaves it out when it is Guid.Empty.
    /// </summary>
    public Guid ActiveGroupItem { get; set; }
    public bool Visible { get; set; }
    public bool IsFloating { get; set; }

    /// <summary>The dock bar that shows the group, when the host's frame has made it.</summary>
    public ToolBarGroupDockBar DockBar => RhinoWindows.Controls.DockBar.FromDictionary(m_dock_bar_id) as ToolBarGroupDockBar;

    public int Count => m_items.Count;

    public ToolBarGroupItem ItemFrom(int index) => index >= 0 && index < m_items.Count ? m_items[index] : null;

    /// <summary>
    /// Guid.Empty never matches, even if an item happens to carry that id.
    /// </summary>
    public ToolBarGroupItem ItemFrom(Guid id) => id == Guid.Empty ? null : m_items.Find(item => item.ID == id);

    public override RuiFile File
    {
      get => base.File;
      internal set
      {
        // Keeps every group item's File equal to the group's.
        base.File = value;
        foreach (var item in m_items)
          item.File = value;
      }
    }

    /// <summary>The buttons of the group's toolbars that take their style from their toolbar get its style.</summary>
    public void SynchToolBarItemDisplayStyle()
    {
      foreach (var item in m_items)
      {
        var toolBar = item.ToolBar();
        // Items whose ToolBar() gives null are skipped.
        if (toolBar == null)
          continue;
        foreach (var button in toolBar)
        {
          // Buttons with their own style keep it. For example, a toolbar with style Text sets Text
          // only on buttons whose DisplayStyleFromParent is true.
          if (button.DisplayStyleFromParent)
            button.DisplayStyle = toolBar.ItemDisplayStyle;
        }
      }
    }

    public ToolBarGroup Clone()
    {
      var copy = CopyTo(new ToolBarGroup());
      copy.m_dock_bar_id = m_dock_bar_id;
      copy.ActiveGroupItem = ActiveGroupItem;
      copy.Visible = Visible;
      copy.IsFloating = IsFloating;
      // Each item is cloned into the copy in the same order.
      foreach (var item in m_items)
        copy.m_items.Add(item.Clone());
      return copy;
    }

    internal override RuiFileItem CloneItem() => Clone();

    internal static ToolBarGroup Read(XmlNode node)
    {
      var group = new ToolBarGroup();
      group.ReadCommon(node);
      // "dock_bar_guid64" is preferred; "dock_bar_guid32" is read only when that fails, and Write
      // emits only the 64 form.
      if (StringParse.TryGetAttributeGuid(node, "dock_bar_guid64", out var dockBar) || StringParse.TryGetAttributeGuid(node, "dock_bar_guid32", out dockBar))
        group.m_dock_bar_id = dockBar;
      if (StringParse.TryGetAttributeGuid(node, "active_tool_bar_group", out var active))
        group.ActiveGroupItem = active;
      var info = node["dock_bar_info"];
      // Both flags start false and are passed by ref, so each stays false unless the helper reads
      // a value into it.
      bool visible = false, floating = false;
      StringParse.GetNodeAttributeBool(info, "visible", ref visible);
      StringParse.GetNodeAttributeBool(info, "floating", ref floating);
      group.Visible = visible;
      group.IsFloating = floating;
      foreach (XmlNode child in node.ChildNodes)
      {
        if (child.Name == ToolBarGroupItem.NodeName)
          group.m_items.Add(ToolBarGroupItem.Read(child));
      }
      return group;
    }

    internal override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(NodeName);
      WriteCommonAttributes(writer);
      // Empty ids are left out, and Read then keeps the default Guid.Empty.
      if (m_dock_bar_id != Guid.Empty)
        writer.WriteAttributeString("dock_bar_guid64", m_dock_bar_id.ToString());
      if (ActiveGroupItem != Guid.Empty)
        writer.WriteAttributeString("active_tool_bar_group", ActiveGroupItem.ToString());
      Text.Write(writer, "text");
      foreach (var item in m_items)
        item.Write(writer);
      // Written after the items; Read finds "dock_bar_info" by name, so its position inside the
      // element does not matter when reading.
      writer.WriteStartElement("dock_bar_info");
      // bool.ToString writes "True" or "False".
      writer.WriteAttributeString("visible", Visible.ToString());
      writer.WriteAttributeString("floating", IsFloating.ToString());
      writer.WriteEndElement();
      writer.WriteEndElement();
    }

    /// <summary>
    /// Only empties the list; the items are not disposed here.
    /// </summary>
    public override void Dispose() => m_items.Clear();
  }
}
