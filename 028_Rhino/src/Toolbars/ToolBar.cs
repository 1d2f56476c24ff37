/*
 * Holds one toolbar of a toolbar file as an ordered list of buttons that it owns, and reads and
 * writes it as one XML element. Every button that is stored, whether read, cloned or swapped in
 * through ModifyItem, passes through Adopt, so its parent and file match the toolbar's. Setting
 * File later pushes the new file down to all the buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Rhino.UI.Controls;
using Rhino.UI.XML;

namespace Toolbars
{
  /// <summary>A toolbar of a toolbar file: its buttons in order, its name and picture. Element "tool_bar".</summary>
  class ToolBar : RuiFileItem, IEnumerable<ToolBarItem>
  {
    internal const string NodeName = "tool_bar";
    readonly List<ToolBarItem> m_items = new List<ToolBarItem>();

    public Guid BitmapId { get; set; }

    /// <summary>How the buttons that take their style from the toolbar show.</summary>
    public RuiSettings.ItemDisplayStyle ItemDisplayStyle { get; set; } = RuiSettings.ItemDisplayStyle.Bitmap;

    public int Count => m_items.Count;

    public ToolBarItem this[int index] => ItemFrom(index);

    /// <summary>
    /// An index out of range gives null instead of throwing; ToolBarControl passes -1 from its hit
    /// test and relies on this.
    /// </summary>
    public ToolBarItem ItemFrom(int index) => index >= 0 && index < m_items.Count ? m_items[index] : null;

    /// <summary>Puts a copy of the button in the place of the button with the id, which it keeps.</summary>
    public bool ModifyItem(Guid id, ToolBarItem item)
    {
      int index = m_items.FindIndex(i => i.ID == id);
      if (index < 0 || item == null)
        return false;
      // The caller's object is copied, not stored, so later changes to it do not reach the
      // toolbar. The copy takes the old id, so anything that refers to that id still finds the
      // button.
      var copy = item.Clone();
      copy.ID = id;
      Adopt(copy);
      m_items[index] = copy;
      // Marks the file's toolbar collection as changed; a toolbar that has no file skips this
      // step.
      if (File != null)
        File.ToolBars.IsModified = true;
      return true;
    }

    void Adopt(ToolBarItem item)
    {
      item.ParentItem = this;
      item.File = File;
    }

    public ToolBar Clone()
    {
      var copy = CopyTo(new ToolBar());
      copy.BitmapId = BitmapId;
      copy.ItemDisplayStyle = ItemDisplayStyle;
      foreach (var item in m_items)
      {
        // Each button is cloned and adopted by the copy, so its parent becomes the new toolbar and
        // not the old one.
        var button = item.Clone();
        copy.Adopt(button);
        copy.m_items.Add(button);
      }
      return copy;
    }

    internal override RuiFileItem CloneItem() => Clone();

    /// <summary>The buttons belong to the file of their toolbar.</summary>
    public override RuiFile File
    {
      get => base.File;
      // Keeps every button's File equal to the toolbar's when the toolbar is given a file.
      internal set
      {
        base.File = value;
        foreach (var item in m_items)
          item.File = value;
      }
    }

    internal static ToolBar Read(XmlNode node)
    {
      var toolBar = new ToolBar();
      toolBar.ReadCommon(node);
      // "bitmap_id" is tried first, and "bitmap_guid" only when that fails; Write emits only
      // "bitmap_id".
      if (StringParse.TryGetAttributeGuid(node, "bitmap_id", out var bitmap) || StringParse.TryGetAttributeGuid(node, "bitmap_guid", out bitmap))
        toolBar.BitmapId = bitmap;
      string style = null;
      // When the attribute is absent, the style stays Bitmap; the current style is passed to
      // ParseEnum as its fallback.
      if (StringParse.GetNodeAttributeString(node, "item_display_style", ref style))
        toolBar.ItemDisplayStyle = ToolBarItem.ParseEnum(style, toolBar.ItemDisplayStyle);
      foreach (XmlNode child in node.ChildNodes)
      {
        // Buttons stand in the toolbar's element or in a "tool_bar_items" element of it.
        var buttons = child.Name == "tool_bar_items" ? child.ChildNodes.Cast<XmlNode>() : new[] { child };
        foreach (var button in buttons)
        {
          // Children with other names, such as "text", are skipped here.
          if (button.Name != ToolBarItem.NodeName)
            continue;
          var item = ToolBarItem.Read(button);
          toolBar.Adopt(item);
          toolBar.m_items.Add(item);
        }
      }
      return toolBar;
    }

    internal override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(NodeName);
      WriteCommonAttributes(writer);
      if (BitmapId != Guid.Empty)
        writer.WriteAttributeString("bitmap_id", BitmapId.ToString());
      // The style is always written, even when it is the default.
      writer.WriteAttributeString("item_display_style", ToolBarItem.EnumText(ItemDisplayStyle));
      Text.Write(writer, "text");
      // Buttons are written directly inside the toolbar element with no "tool_bar_items" wrapper;
      // Read accepts both forms.
      foreach (var item in m_items)
        item.Write(writer);
      writer.WriteEndElement();
    }

    /// <summary>
    /// Only empties the list; the buttons themselves are not disposed here.
    /// </summary>
    public override void Dispose() => m_items.Clear();

    public IEnumerator<ToolBarItem> GetEnumerator() => m_items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
