using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Toolbars
{
  /// <summary>A menu of a toolbar file: its items in order (an item may open a sub-menu). Element "menu".</summary>
  class Menu : RuiFileItem, IEnumerable<MenuItem>
  {
    internal const string NodeName = "menu";
    readonly List<MenuItem> m_items = new List<MenuItem>();

    public override RuiFile File
    {
      get => base.File;
      internal set
      {
        base.File = value;
        foreach (var item in m_items)
          item.File = value;
      }
    }

    /// <summary>Puts a copy of the item in the place of the item with the id, which it keeps.</summary>
    public bool ModifyItem(Guid id, MenuItem item)
    {
      int index = m_items.FindIndex(i => i.ID == id);
      if (index < 0 || item == null)
        return false;
      var copy = item.Clone();
      copy.ID = id;
      copy.ParentItem = this;
      copy.File = File;
      m_items[index] = copy;
      if (File != null)
        File.Menus.IsModified = true;
      return true;
    }

    /// <summary>Counts the items of the menu and its sub-menus that run the macro, adding each to the list.</summary>
    internal int MacroReferenceCount(Guid libraryId, Guid macroId, List<MenuItem> items)
    {
      int count = 0;
      foreach (var item in m_items)
      {
        if (item.SubMenu != null)
          count += item.SubMenu.MacroReferenceCount(libraryId, macroId, items);
        else if (item.MacroId == macroId && item.MacroLibraryId == libraryId)
        {
          items.Add(item);
          count++;
        }
      }
      return count;
    }

    public Menu Clone()
    {
      var copy = CopyTo(new Menu());
      foreach (var item in m_items)
      {
        var child = item.Clone();
        child.ParentItem = copy;
        copy.m_items.Add(child);
      }
      return copy;
    }

    internal override RuiFileItem CloneItem() => Clone();

    internal static Menu Read(XmlNode node)
    {
      var menu = new Menu();
      menu.ReadCommon(node);
      foreach (XmlNode child in node.ChildNodes)
      {
        MenuItem item = null;
        if (child.Name == MenuItem.NodeName)
          item = MenuItem.Read(child);
        else if (child.Name == NodeName)
        {
          // A menu inside a menu is an item that opens it.
          var subMenu = Read(child);
          item = new MenuItem { ID = subMenu.ID, SubMenu = subMenu };
        }
        if (item == null)
          continue;
        item.ParentItem = menu;
        menu.m_items.Add(item);
      }
      return menu;
    }

    internal override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(NodeName);
      WriteCommonAttributes(writer);
      Text.Write(writer, "text");
      foreach (var item in m_items)
        item.Write(writer);
      writer.WriteEndElement();
    }

    public override void Dispose() => m_items.Clear();

    public IEnumerator<MenuItem> GetEnumerator() => m_items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
