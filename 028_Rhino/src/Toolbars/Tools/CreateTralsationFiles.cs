/*
 * Writes a translation file for a toolbar file. The file is tagged with the toolbar file's guid
 * and language id 1033, and lists each localized text under its item-and-element key together with
 * its English text.
 */
using System.Text;
using System.Xml;
using Rhino.UI.XML;

namespace Rhino.UI.Internal.Tools
{
  /// <summary>Writes the English texts of a toolbar file into a translation file ("rui_strings", one "string" a text).</summary>
  static class CreateTralsationFiles
  {
    public static bool Create(string ruiFileName, string translationFileName)
    {
      var document = RuiTextElements.Load(ruiFileName);
      // A document with no root gives an empty file_guid instead of failing.
      var guid = document.DocumentElement?.GetAttribute("guid") ?? string.Empty;
      return FileWriter.WriteNew(translationFileName, Encoding.UTF8, writer =>
      {
        writer.WriteStartElement(RuiTextElements.TranslationNode);
        writer.WriteAttributeString("file_guid", guid);
        writer.WriteAttributeString("language_id", "1033");
        foreach (var pair in RuiTextElements.Find(document))
        {
          var english = RuiTextElements.English(pair.Value);
          // Texts without an English version are skipped, so the file lists only what can be
          // translated.
          if (string.IsNullOrEmpty(english))
            continue;
          writer.WriteStartElement(RuiTextElements.StringNode);
          writer.WriteAttributeString("id", pair.Key);
          writer.WriteString(english);
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      });
    }
  }
}
