/*
 * Models one menu entry: a macro to run (by macro id and library id), a separator, or a holder of
 * SubMenu. Setting File passes the file down to the sub-menu, and the Menu setter passes it on to
 * that menu's items. Read handles only "menu_item" elements; Menu.Read makes sub-menu items
 * itself. Write hands a sub-menu item over to the sub-menu.
 */
using System;
using System.Xml;
using Rhino.UI.XML;

namespace Toolbars
{
  /// <summary>
  /// An item of a menu: the macro it runs (from the menu's file, or from a library file), or the
  /// sub-menu it opens, or a separator. Element "menu_item" ("menu" for an item that opens a sub-menu).
  /// </summary>
  class MenuItem : RuiFileItem
  {
    internal const string NodeName = "menu_item";

    /// <summary>
    /// Set by Menu when it adds the item.
    /// </summary>
    public Menu ParentItem { get; internal set; }
    public Menu SubMenu { get; internal set; }
    public Guid MacroId { get; set; }
    public Guid MacroLibraryId { get; set; }
    public bool IsSeparator { get; set; }

    /// <summary>The item updates a plug-in that loads on demand (the file's plug-in).</summary>
    public bool IsDemandLoadUpdatePlugIn { get; set; }

    /// <summary>
    /// Looked up from MacroLibraryId and MacroId each time it is read.
    /// </summary>
    public Macro Macro => FindMacro(MacroLibraryId, MacroId);

    public override RuiFile File
    {
      get => base.File;
      internal set
      {
        // Keeps the whole sub-menu tree pointing at the same file as this item.
        base.File = value;
        if (SubMenu != null)
          SubMenu.File = value;
      }
    }

    public MenuItem Clone()
    {
      var copy = CopyTo(new MenuItem());
      // The copy keeps the old parent until Menu.Clone or Menu.ModifyItem sets its own.
      copy.ParentItem = ParentItem;
      // A deep copy, so editing the copy's sub-menu leaves the original unchanged.
      copy.SubMenu = SubMenu?.Clone();
      copy.MacroId = MacroId;
      copy.MacroLibraryId = MacroLibraryId;
      copy.IsSeparator = IsSeparator;
      copy.IsDemandLoadUpdatePlugIn = IsDemandLoadUpdatePlugIn;
      return copy;
    }

    internal override RuiFileItem CloneItem() => Clone();

    internal static MenuItem Read(XmlNode node)
    {
      var item = new MenuItem();
      item.ReadCommon(node);
      string type = null;
      // True only when "item_type" is present and equals "separator" in any case; a missing
      // attribute or any other value gives false.
      item.IsSeparator = StringParse.GetNodeAttributeString(node, "item_type", ref type) && string.Equals(type, "separator", StringComparison.OrdinalIgnoreCase);
      // Starts false, so the flag stays off unless the call sets it.
      bool demandLoad = false;
      StringParse.GetNodeAttributeBool(node, "demand_load_update_plug_in", ref demandLoad);
      item.IsDemandLoadUpdatePlugIn = demandLoad;
      // TryParse fails on a missing element (null text), leaving Guid.Empty.
      if (Guid.TryParse(node["macro_id"]?.InnerText, out var macro))
        item.MacroId = macro;
      if (Guid.TryParse(node["macro_lib_id"]?.InnerText, out var library))
        item.MacroLibraryId = library;
      return item;
    }

    internal override void Write(XmlWriter writer)
    {
      if (SubMenu != null)
      {
        // Writes a "menu" element instead of "menu_item". Menu.Read gives such an item its
        // sub-menu's ID, so this item's own attributes and text are not written.
        SubMenu.Write(writer);
        return;
      }
      writer.WriteStartElement(NodeName);
      WriteCommonAttributes(writer);
      if (IsSeparator)
        writer.WriteAttributeString("item_type", "separator");
      if (IsDemandLoadUpdatePlugIn)
        writer.WriteAttributeString("demand_load_update_plug_in", "true");
      Text.Write(writer, "text");
      // Empty ids are left out, which Read turns back into Guid.Empty.
      if (MacroId != Guid.Empty)
        writer.WriteElementString("macro_id", MacroId.ToString());
      if (MacroLibraryId != Guid.Empty)
        writer.WriteElementString("macro_lib_id", MacroLibraryId.ToString());
      writer.WriteEndElement();
    }
  }
}
