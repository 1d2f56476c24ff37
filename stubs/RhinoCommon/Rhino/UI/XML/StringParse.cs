// Stand-in for the host SDK: Rhino.UI.XML.StringParse, reading typed values from the attributes of an
// XML node (the host's UI files). A missing or unreadable attribute leaves the value as it was.
using System;
using System.Globalization;
using System.Xml;

namespace Rhino.UI.XML
{
  public static class StringParse
  {
    static string Attribute(XmlNode node, string name) => node?.Attributes?[name]?.Value;

    public static bool GetNodeAttributeString(XmlNode node, string name, ref string value)
    {
      var s = Attribute(node, name);
      if (s == null)
        return false;
      value = s;
      return true;
    }

    public static bool GetNodeAttributeInt(XmlNode node, string name, ref int value)
    {
      if (!int.TryParse(Attribute(node, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
        return false;
      value = i;
      return true;
    }

    public static bool GetNodeAttributeUInt(XmlNode node, string name, ref uint value)
    {
      if (!uint.TryParse(Attribute(node, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
        return false;
      value = i;
      return true;
    }

    public static bool GetNodeAttributeBool(XmlNode node, string name, ref bool value)
    {
      var s = Attribute(node, name);
      if (s == null)
        return false;
      if (bool.TryParse(s, out var b))
        value = b;
      else if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
        value = i != 0;
      else
        return false;
      return true;
    }

    public static bool TryGetAttributeGuid(XmlNode node, string name, out Guid value) => Guid.TryParse(Attribute(node, name), out value);

    /// <summary>A menu string as the host's UI files hold it: tabs (before accelerator keys) written as "\t".</summary>
    public static string MenuStringToXmlString(string menuString) => menuString?.Replace("\t", "\\t");
  }
}
