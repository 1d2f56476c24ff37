/*
 * Holds one tab of a toolbar group as the id of the toolbar it shows. The toolbar itself is looked
 * up in the owning file's toolbars only when asked for, and the id is read, written and cloned
 * along with the common item data.
 */
using System;
using System.Xml;

namespace Toolbars
{
  /// <summary>A tab of a toolbar group: the toolbar it shows. Element "tool_bar_group_item".</summary>
  class ToolBarGroupItem : RuiFileItem
  {
    internal const string NodeName = "tool_bar_group_item";

    public Guid ToolBarID { get; set; }

    /// <summary>
    /// Null when the item belongs to no file.
    /// </summary>
    public ToolBar ToolBar() => File?.ToolBars.ItemFrom(ToolBarID);

    public ToolBarGroupItem Clone()
    {
      var copy = CopyTo(new ToolBarGroupItem());
      copy.ToolBarID = ToolBarID;
      return copy;
    }

    internal override RuiFileItem CloneItem() => Clone();

    internal static ToolBarGroupItem Read(XmlNode node)
    {
      var item = new ToolBarGroupItem();
      item.ReadCommon(node);
      // A missing or unparsable tool_bar_id leaves ToolBarID at Guid.Empty.
      if (Guid.TryParse(node["tool_bar_id"]?.InnerText, out var toolBarId))
        item.ToolBarID = toolBarId;
      return item;
    }

    internal override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(NodeName);
      WriteCommonAttributes(writer);
      Text.Write(writer, "text");
      writer.WriteElementString("tool_bar_id", ToolBarID.ToString());
      writer.WriteEndElement();
    }
  }
}
