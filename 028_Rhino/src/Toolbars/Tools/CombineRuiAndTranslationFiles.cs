using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Rhino.UI.Internal.Tools
{
  /// <summary>Puts the texts of translation files (each for a language id) into a toolbar file, written to the destination.</summary>
  static class CombineRuiAndTranslationFiles
  {
    public static bool Combine(string ruiFileName, List<KeyValuePair<string, int>> translationFiles, string destinationFileName)
    {
      var document = RuiTextElements.Load(ruiFileName);
      var elements = RuiTextElements.Find(document).GroupBy(pair => pair.Key).ToDictionary(g => g.Key, g => g.Select(pair => pair.Value).ToList());
      foreach (var translation in translationFiles)
      {
        var localeName = "locale_" + translation.Value.ToString(CultureInfo.InvariantCulture);
        foreach (XmlElement text in RuiTextElements.Load(translation.Key).GetElementsByTagName(RuiTextElements.StringNode))
        {
          if (!elements.TryGetValue(text.GetAttribute("id"), out var targets))
            continue;
          foreach (var target in targets)
          {
            // An element with its English text only as plain text gets it as a locale child first.
            if (target.SelectSingleNode("*") == null && !string.IsNullOrEmpty(target.InnerText))
            {
              var english = target.InnerText;
              target.InnerText = string.Empty;
              target.AppendChild(document.CreateElement("locale_1033")).InnerText = english;
            }
            var locale = target[localeName] ?? (XmlElement)target.AppendChild(document.CreateElement(localeName));
            locale.InnerText = text.InnerText;
          }
        }
      }
      document.Save(destinationFileName);
      return true;
    }
  }
}
