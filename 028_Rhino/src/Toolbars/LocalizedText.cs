using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Rhino.UI.Controls;

namespace Toolbars
{
  /// <summary>
  /// A text of a toolbar file in several languages, keyed by locale id. In the file it is an element
  /// holding one "locale_N" child per language ("&lt;text&gt;&lt;locale_1033&gt;Line&lt;/locale_1033&gt;&lt;/text&gt;").
  /// </summary>
  class LocalizedText
  {
    const int English = 1033;
    readonly SortedDictionary<int, string> m_texts = new SortedDictionary<int, string>();

    /// <summary>The text in the user interface's language (English when it has none).</summary>
    public string Text
    {
      get => LocaleText(RuiSettings.LanguageIdentifier, true);
      set => SetLocaleText(RuiSettings.LanguageIdentifier, value);
    }

    /// <summary>The text in the language; with englishWhenMissing, the English text when there is none in it.</summary>
    public string LocaleText(int locale, bool englishWhenMissing)
    {
      if (m_texts.TryGetValue(locale, out var text))
        return text;
      if (englishWhenMissing && m_texts.TryGetValue(English, out text))
        return text;
      return string.Empty;
    }

    public void SetLocaleText(int locale, string text) => m_texts[locale] = text ?? string.Empty;

    public LocalizedText Clone()
    {
      var copy = new LocalizedText();
      foreach (var pair in m_texts)
        copy.m_texts.Add(pair.Key, pair.Value);
      return copy;
    }

    /// <summary>Reads the element; an element with plain text only holds the English text.</summary>
    internal static LocalizedText Read(XmlNode node)
    {
      var text = new LocalizedText();
      foreach (XmlNode child in node.ChildNodes)
      {
        if (child.NodeType == XmlNodeType.Element && child.Name.StartsWith("locale_") &&
            int.TryParse(child.Name.Substring("locale_".Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out var locale))
          text.SetLocaleText(locale, child.InnerText);
      }
      if (text.m_texts.Count == 0 && !string.IsNullOrEmpty(node.InnerText))
        text.SetLocaleText(English, node.InnerText);
      return text;
    }

    internal void Write(XmlWriter writer, string elementName)
    {
      writer.WriteStartElement(elementName);
      foreach (var pair in m_texts)
        writer.WriteElementString("locale_" + pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value);
      writer.WriteEndElement();
    }
  }
}
