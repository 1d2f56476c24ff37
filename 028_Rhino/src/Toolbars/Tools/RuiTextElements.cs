using System;
using System.Collections.Generic;
using System.Xml;

namespace Rhino.UI.Internal.Tools
{
  /// <summary>
  /// The localized texts of a toolbar file's XML (an item's "text", "tooltip", "help_text",
  /// "menu_text" and "button_text" elements), each known by the id of its item and its element's name,
  /// as the translation files list them.
  /// </summary>
  static class RuiTextElements
  {
    static readonly string[] Names = { "text", "tooltip", "help_text", "menu_text", "button_text" };

    internal const string TranslationNode = "rui_strings";
    internal const string StringNode = "string";

    /// <summary>Each text element of the document with the id of its item.</summary>
    internal static IEnumerable<KeyValuePair<string, XmlElement>> Find(XmlDocument document)
    {
      foreach (var name in Names)
      {
        foreach (XmlElement element in document.GetElementsByTagName(name))
        {
          var owner = (element.ParentNode as XmlElement)?.GetAttribute("guid");
          if (Guid.TryParse(owner, out var id))
            yield return new KeyValuePair<string, XmlElement>(Key(id, name), element);
        }
      }
    }

    internal static string Key(Guid owner, string element) => owner.ToString("D") + "/" + element;

    /// <summary>The English text of the element (its "locale_1033" child, or its own text when it has no locale children).</summary>
    internal static string English(XmlElement element)
    {
      var english = element["locale_1033"];
      if (english != null)
        return english.InnerText;
      return element.SelectSingleNode("*") == null ? element.InnerText : string.Empty;
    }

    internal static XmlDocument Load(string fileName)
    {
      var document = new XmlDocument { XmlResolver = null };
      document.Load(fileName);
      return document;
    }
  }
}
