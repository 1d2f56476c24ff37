/*
 * Holds one command macro and moves it between memory and the file. Read builds a Macro from its
 * element and Write writes it back, with the text elements first and "script" last. Clone copies
 * each LocalizedText too, so the editor can change a copy while the file's macro stays as it was.
 * Equals looks only at the user interface language (with English as fallback), so two macros whose
 * texts differ only in other languages compare equal.
 */
using System;
using System.Xml;
using Rhino.UI.XML;

namespace Toolbars
{
  /// <summary>
  /// A command macro of a toolbar file: the script a button or menu item runs, its texts (name, button,
  /// menu, help, tool-tip) and its picture (an id in the file's bitmaps). Element "macro_item".
  /// </summary>
  class Macro : RuiFileItem
  {
    internal const string NodeName = "macro_item";

    public Guid BitmapId { get; set; }
    public string Script { get; set; } = string.Empty;
    /// <summary>
    /// The setters are private, so only Clone and Read swap these objects; other code changes the
    /// texts inside them.
    /// </summary>
    public LocalizedText ButtonText { get; private set; } = new LocalizedText();
    public LocalizedText MenuText { get; private set; } = new LocalizedText();
    public LocalizedText HelpText { get; private set; } = new LocalizedText();
    public LocalizedText ToolTip { get; private set; } = new LocalizedText();

    /// <summary>
    /// Reads the user interface language's text, falling back to English. Setting it writes only
    /// that language, so with language 1031 set, the English entry stays unchanged.
    /// </summary>
    public string ButtonTextString
    {
      get => ButtonText.Text;
      set => ButtonText.Text = value;
    }

    public string ToolTipString
    {
      get => ToolTip.Text;
      set => ToolTip.Text = value;
    }

    /// <summary>
    /// Read-only; the editor writes through HelpText.Text instead.
    /// </summary>
    public string HelpTextString => HelpText.Text;

    public Macro Clone()
    {
      var copy = CopyTo(new Macro());
      copy.BitmapId = BitmapId;
      copy.Script = Script;
      // Without these clones, the copy and the original would share one text object, and editing
      // the copy would change the file's macro.
      copy.ButtonText = ButtonText.Clone();
      copy.MenuText = MenuText.Clone();
      copy.HelpText = HelpText.Clone();
      copy.ToolTip = ToolTip.Clone();
      return copy;
    }

    internal override RuiFileItem CloneItem() => Clone();

    /// <summary>True when both macros run the same script with the same texts and picture (and, with compareIds, have the same id).</summary>
    public static bool Equals(Macro a, Macro b, bool compareIds)
    {
      // Both null gives true; only one null gives false.
      if (a == null || b == null)
        return a == b;
      if (compareIds && a.ID != b.ID)
        return false;
      // Each text is compared after the English fallback: with language 1031, a macro having
      // "Line" under 1031 equals one having "Line" only under English.
      int language = Rhino.UI.Controls.RuiSettings.LanguageIdentifier;
      return a.BitmapId == b.BitmapId && a.Script == b.Script
        && a.TextString == b.TextString
        && a.ButtonText.LocaleText(language, true) == b.ButtonText.LocaleText(language, true)
        && a.MenuText.LocaleText(language, true) == b.MenuText.LocaleText(language, true)
        && a.HelpText.LocaleText(language, true) == b.HelpText.LocaleText(language, true)
        && a.ToolTip.LocaleText(language, true) == b.ToolTip.LocaleText(language, true);
    }

    internal static Macro Read(XmlNode node)
    {
      var macro = new Macro();
      macro.ReadCommon(node);
      // "bitmap_guid" is read only when "bitmap_id" does not give an id; Write always uses
      // "bitmap_id".
      if (StringParse.TryGetAttributeGuid(node, "bitmap_id", out var bitmap) || StringParse.TryGetAttributeGuid(node, "bitmap_guid", out bitmap))
        macro.BitmapId = bitmap;
      // A missing script element gives an empty script, not null.
      macro.Script = node["script"]?.InnerText ?? string.Empty;
      // A missing text element keeps the empty LocalizedText from the initializer.
      if (node["button_text"] != null)
        macro.ButtonText = LocalizedText.Read(node["button_text"]);
      if (node["menu_text"] != null)
        macro.MenuText = LocalizedText.Read(node["menu_text"]);
      if (node["help_text"] != null)
        macro.HelpText = LocalizedText.Read(node["help_text"]);
      if (node["tooltip"] != null)
        macro.ToolTip = LocalizedText.Read(node["tooltip"]);
      return macro;
    }

    internal override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(NodeName);
      WriteCommonAttributes(writer);
      // An empty id is left out; on reading, BitmapId then keeps its default, Guid.Empty.
      if (BitmapId != Guid.Empty)
        writer.WriteAttributeString("bitmap_id", BitmapId.ToString());
      Text.Write(writer, "text");
      ToolTip.Write(writer, "tooltip");
      HelpText.Write(writer, "help_text");
      ButtonText.Write(writer, "button_text");
      MenuText.Write(writer, "menu_text");
      // A null script is written as an empty element, so reading it back gives an empty string.
      writer.WriteElementString("script", Script ?? string.Empty);
      writer.WriteEndElement();
    }
  }
}
