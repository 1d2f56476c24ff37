using Eto.Drawing;
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Rhino.Toolbars.IO.Legacy
{
  /// <summary>
  /// Writing counterparts of XmlUtils: values are written in the forms XmlUtils reads back, enums
  /// as their numbers, sizes and points as comma-separated invariant numbers.
  /// </summary>
  internal static class XmlWriteUtils
  {
    public static XmlElement AddElement(this XmlNode parent, string name)
    {
      // A document's OwnerDocument is null, so the document itself creates the element when it is
      // the parent.
      var document = parent as XmlDocument ?? parent.OwnerDocument;
      var element = document.CreateElement(name);
      parent.AppendChild(element);
      return element;
    }

    public static XmlElement AddElement(this XmlNode parent, string name, string text)
    {
      var element = parent.AddElement(name);
      // Null text gives an empty element rather than none.
      element.InnerText = text ?? string.Empty;
      return element;
    }

    public static XmlElement Attr(this XmlElement element, string name, object value)
    {
      // A null value writes an empty attribute; it is not omitted.
      element.SetAttribute(name, Format(value));
      return element;
    }

    /// <summary>
    /// Enum must come before IFormattable, since enums implement it and would otherwise be written
    /// by name. A double 1.5 gives "1.5" in any culture; a bool is not IFormattable and gives
    /// "True" or "False".
    /// </summary>
    public static string Format(object value) => value switch
    {
      Enum e => Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
      Size s => FormattableString.Invariant($"{s.Width},{s.Height}"),
      PointF p => FormattableString.Invariant($"{p.X},{p.Y}"),
      RectangleF r => FormattableString.Invariant($"{r.X},{r.Y},{r.Width},{r.Height}"),
      IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
      _ => value?.ToString() ?? string.Empty
    };

    /// <summary>
    /// One "locale_N" child per text, English (US) first. Empty text is left out.
    /// </summary>
    public static void AddLocaleText(this XmlNode parent, string name, LegacyLocaleText text)
    {
      if (text == null || text.IsEmpty())
        return;
      var element = parent.AddElement(name);
      // OrderBy is stable, so the other locales keep their order after English (US).
      foreach (var pair in text.OrderBy(p => p.Key == LegacyLocale.English_US ? 0 : 1))
        element.AddElement("locale_" + ((int)pair.Key).ToString(CultureInfo.InvariantCulture), pair.Value);
    }

    public static void AddMenu(this XmlNode parent, LegacyMenu menu)
    {
      var element = parent.AddElement("menu").Attr("guid", menu.Id).Attr("platforms", menu.Platforms);
      if (!string.IsNullOrEmpty(menu.ExtendRhinoMenu))
        element.Attr("ExtendRhinoMenu", menu.ExtendRhinoMenu);
      element.AddLocaleText("text", menu.Name);
      // A nested menu is written before this menu's items.
      if (menu.Menu != null)
        element.AddMenu(menu.Menu);

      foreach (var item in menu.Children)
      {
        var itemElement = element.AddElement("menu_item").Attr("guid", item.Id).Attr("platforms", item.Platforms).Attr("item_type", item.ItemType);
        if (!string.IsNullOrEmpty(item.ExtendRhinoMenu))
          itemElement.Attr("ExtendRhinoMenu", item.ExtendRhinoMenu);
        itemElement.AddLocaleText("text", item.Name);
        if (!item.Macro.IsEmpty())
          itemElement.AddElement("macro_id", Format(item.Macro.Id));
        if (!item.MacroLib.IsEmpty())
          itemElement.AddElement("macro_lib_id", Format(item.MacroLib.Id));
      }
    }

    public static void AddIcon(this XmlNode parent, LegacyToolbarSvgIcon icon)
    {
      var element = parent.AddElement("icon").Attr("guid", icon.Id).Attr("source_guid", icon.SourceGuid).Attr("modified", icon.Modified);
      if (!string.IsNullOrEmpty(icon.SvgName))
        element.Attr("name", icon.SvgName);
      if (!string.IsNullOrEmpty(icon.DarkSvg))
        element.AddElement("dark_svg", icon.DarkSvg);
      if (!string.IsNullOrEmpty(icon.LightSvg))
        element.AddElement("light_svg", icon.LightSvg);
      foreach (var png in icon.PngBytes)
        element.AddElement("png", Convert.ToBase64String(png.Bytes));
    }
  }
}
