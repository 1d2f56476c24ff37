// Stand-in for the host SDK: Rhino.PersistentSettingsConverter, the text form of list and dictionary
// settings: <list><value>a</value>...</list> and <dictionary><entry key="k">v</entry>...</dictionary>.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Rhino
{
  public static class PersistentSettingsConverter
  {
    public static string ToString(string[] values) =>
      new XElement("list", (values ?? new string[0]).Select(v => new XElement("value", v ?? string.Empty))).ToString(SaveOptions.DisableFormatting);

    public static string ToString(KeyValuePair<string, string>[] values) =>
      new XElement("dictionary", (values ?? new KeyValuePair<string, string>[0]).Select(kv => new XElement("entry", new XAttribute("key", kv.Key ?? string.Empty), kv.Value ?? string.Empty))).ToString(SaveOptions.DisableFormatting);

    internal static bool TryParseStringList(string text, out string[] values)
    {
      values = null;
      var root = Parse(text, "list");
      if (root == null)
        return false;
      values = root.Elements("value").Select(e => e.Value).ToArray();
      return true;
    }

    internal static bool TryParseStringDictionary(string text, out KeyValuePair<string, string>[] values)
    {
      values = null;
      var root = Parse(text, "dictionary");
      if (root == null)
        return false;
      values = root.Elements("entry").Select(e => new KeyValuePair<string, string>((string)e.Attribute("key") ?? string.Empty, e.Value)).ToArray();
      return true;
    }

    static XElement Parse(string text, string name)
    {
      try
      {
        var root = XElement.Parse(text ?? string.Empty);
        return root.Name == name ? root : null;
      }
      catch (XmlException)
      {
        return null;
      }
    }
  }
}
