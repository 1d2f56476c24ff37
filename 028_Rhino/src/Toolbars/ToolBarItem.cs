/*
 * Holds one toolbar button as ids: a macro for each mouse button (optionally from a library) and a
 * linked toolbar, turned into objects only when asked for. Read accepts both the id elements and
 * an older guid-attribute form, and keeps defaults for anything missing or unparsable. Write emits
 * only the id elements and leaves out empty ids. EnumText and ParseEnum convert enum values to and
 * from the file's lowercase, underscored spelling, so written values read back the same.
 */
using System;
using System.Xml;
using Rhino.UI.Controls;
using Rhino.UI.XML;

namespace Toolbars
{
  /// <summary>
  /// A button of a toolbar: the macros its left and right mouse buttons run (from the toolbar's file,
  /// or from a library file), the toolbar it may open, and how it shows. Element "tool_bar_item".
  /// </summary>
  class ToolBarItem : RuiFileItem
  {
    internal const string NodeName = "tool_bar_item";

    public ToolBar ParentItem { get; internal set; }
    public Guid LeftMacroId { get; set; }
    public Guid RightMacroId { get; set; }
    public Guid LeftMacroLibraryId { get; set; }
    public Guid RightMacroLibraryId { get; set; }
    public Guid LinkedToolBarId { get; set; }
    public ToolbarItemLinkStyle LinkStyle { get; set; }
    /// <summary>
    /// Bitmap stays when the file gives no display_style or one that names no value.
    /// </summary>
    public RuiSettings.ItemDisplayStyle DisplayStyle { get; set; } = RuiSettings.ItemDisplayStyle.Bitmap;
    public bool DisplayStyleFromParent { get; set; } = true;

    public Macro LeftMacro => FindMacro(LeftMacroLibraryId, LeftMacroId);
    public Macro RightMacro => FindMacro(RightMacroLibraryId, RightMacroId);
    /// <summary>
    /// An empty id means no link; otherwise the file's toolbar list resolves it, and an item with
    /// no file gives null.
    /// </summary>
    public ToolBar LinkedToolBar => LinkedToolBarId == Guid.Empty ? null : File?.ToolBars.ItemFrom(LinkedToolBarId);

    public ToolBarItem Clone()
    {
      var copy = CopyTo(new ToolBarItem());
      // The parent is shared rather than cloned, so the copy still points at the same toolbar.
      copy.ParentItem = ParentItem;
      copy.LeftMacroId = LeftMacroId;
      copy.RightMacroId = RightMacroId;
      copy.LeftMacroLibraryId = LeftMacroLibraryId;
      copy.RightMacroLibraryId = RightMacroLibraryId;
      copy.LinkedToolBarId = LinkedToolBarId;
      copy.LinkStyle = LinkStyle;
      copy.DisplayStyle = DisplayStyle;
      copy.DisplayStyleFromParent = DisplayStyleFromParent;
      return copy;
    }

    internal override RuiFileItem CloneItem() => Clone();

    internal static ToolBarItem Read(XmlNode node)
    {
      var item = new ToolBarItem();
      item.ReadCommon(node);
      string style = null;
      if (StringParse.GetNodeAttributeString(node, "display_style", ref style))
        item.DisplayStyle = ParseEnum(style, item.DisplayStyle);
      // The ref value starts at the default true, which stands whenever the call leaves it
      // unchanged.
      bool fromParent = item.DisplayStyleFromParent;
      StringParse.GetNodeAttributeBool(node, "display_style_from_parent", ref fromParent);
      item.DisplayStyleFromParent = fromParent;
      // The id element wins when it parses; otherwise the guid attribute of the older left_macro
      // element is used.
      item.LeftMacroId = GuidOf(node["left_macro_id"]) ?? GuidOfAttribute(node["left_macro"]);
      item.RightMacroId = GuidOf(node["right_macro_id"]) ?? GuidOfAttribute(node["right_macro"]);
      // Library ids have no older form, so a missing one becomes Guid.Empty.
      item.LeftMacroLibraryId = GuidOf(node["left_macro_lib_id"]) ?? Guid.Empty;
      item.RightMacroLibraryId = GuidOf(node["right_macro_lib_id"]) ?? Guid.Empty;
      var link = node["link"];
      if (link != null)
      {
        item.LinkedToolBarId = GuidOfAttribute(link);
        string linkStyle = null;
        // A link element without a usable style attribute counts as Normal.
        item.LinkStyle = StringParse.GetNodeAttributeString(link, "style", ref linkStyle) ? ParseEnum(linkStyle, ToolbarItemLinkStyle.Normal) : ToolbarItemLinkStyle.Normal;
      }
      return item;
    }

    internal override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(NodeName);
      WriteCommonAttributes(writer);
      writer.WriteAttributeString("display_style", EnumText(DisplayStyle));
      writer.WriteAttributeString("display_style_from_parent", DisplayStyleFromParent.ToString());
      Text.Write(writer, "text");
      WriteGuid(writer, "left_macro_id", LeftMacroId);
      WriteGuid(writer, "left_macro_lib_id", LeftMacroLibraryId);
      WriteGuid(writer, "right_macro_id", RightMacroId);
      WriteGuid(writer, "right_macro_lib_id", RightMacroLibraryId);
      // An empty or unlinked link writes no element, so on reading it back LinkStyle stays at its
      // default, Unlinked.
      if (LinkedToolBarId != Guid.Empty && LinkStyle != ToolbarItemLinkStyle.Unlinked)
      {
        writer.WriteStartElement("link");
        writer.WriteAttributeString("guid", LinkedToolBarId.ToString());
        writer.WriteAttributeString("style", EnumText(LinkStyle));
        writer.WriteEndElement();
      }
      writer.WriteEndElement();
    }

    static void WriteGuid(XmlWriter writer, string name, Guid id)
    {
      if (id != Guid.Empty)
        writer.WriteElementString(name, id.ToString());
    }

    /// <summary>
    /// Null, rather than Guid.Empty, marks a missing or unparsable element, so callers can fall
    /// back with ??.
    /// </summary>
    static Guid? GuidOf(XmlNode node) => node != null && Guid.TryParse(node.InnerText, out var id) ? id : (Guid?)null;

    static Guid GuidOfAttribute(XmlNode node) => StringParse.TryGetAttributeGuid(node, "guid", out var id) ? id : Guid.Empty;

    /// <summary>An enum value as the file writes it: "BitmapAndText" as "bitmap_and_text".</summary>
    internal static string EnumText<TEnum>(TEnum value) where TEnum : struct
    {
      var name = value.ToString();
      var text = new System.Text.StringBuilder();
      for (int i = 0; i < name.Length; i++)
      {
        // For example, BitmapAndText gives bitmap_and_text: an underscore goes before every
        // uppercase letter except the first, and all letters are lowered.
        if (i > 0 && char.IsUpper(name[i]))
          text.Append('_');
        text.Append(char.ToLowerInvariant(name[i]));
      }
      return text.ToString();
    }

    /// <summary>An enum value from the file's text (underscores and case not minded); the default when it names none.</summary>
    internal static TEnum ParseEnum<TEnum>(string text, TEnum defaultValue) where TEnum : struct
      => Enum.TryParse(text?.Replace("_", ""), true, out TEnum value) && Enum.IsDefined(typeof(TEnum), value) ? value : defaultValue;
  }
}
