/*
 * Extension helpers that read typed values out of XmlNode trees for the legacy toolbar reader.
 * Most getters accept a null node and return a default when text is missing or fails to parse, so
 * callers can chain lookups without checks. Key-based overloads first resolve an attribute or
 * child node, then pass it to the overload that parses InnerText. Size, point and rectangle values
 * are comma-separated lists and must have exactly the expected number of parts. Further helpers
 * enumerate children or attributes, merge them, and move nodes to the front by name.
 */
using Eto.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Rhino.Toolbars.IO.Legacy
{
  internal static class XmlUtils
  {
#pragma warning disable CS0219 //unused variables

    /// <summary>
    /// Selects the child at the XPath key and parses it. A null node or no match yields an empty
    /// LegacyLocaleText.
    /// </summary>
    public static LegacyLocaleText GetLocaleText(this XmlNode node, string key) => GetLocaleText(node?.SelectSingleNode(key));

    /// <summary>
    /// A node with no child elements is treated as plain English (US) text. Otherwise each child named
    /// "locale_N" is stored under locale N.
    /// </summary>
    public static LegacyLocaleText GetLocaleText(this XmlNode textNode)
    {
      var ret = new LegacyLocaleText();
      if (textNode == null)
        return ret;
      if (!textNode.ChildNodes.OfType<XmlElement>().Any())
      {
        // A node with no child elements always yields exactly one English (US) entry, empty when the
        // node has no text.
        ret.TryAddLocale(LegacyLocale.English_US, textNode?.InnerText ?? string.Empty);
        return ret;
      }
      foreach (var node in textNode.Nodes())
      {
        // Names that are not a number once "locale_" is removed fail the parse and are skipped.
        // For example "locale_1033" is stored under 1033, while "#text" or "locale_x" are ignored.
        if (int.TryParse(node.Name.Replace("locale_", ""), out var key)) ret.TryAddLocale((LegacyLocale)key, node?.InnerText ?? string.Empty);
      }
      // Runs once after all children and only adds an empty English (US) entry when TryAddLocale refuses
      // duplicates. Which entry survives for a locale read twice depends on TryAddLocale.
      ret.TryAddLocale(LegacyLocale.English_US, string.Empty);
      return ret;
    }

    public static Version GetVersion(Dictionary<string, string> attributes, string key)
    {
      if (!attributes.TryGetValue(key, out var text)) return new Version();
      if (!Version.TryParse(text, out var version)) return new Version();
      return version;
    }

    /// <summary>
    /// Builds the version from separate major_ver and minor_ver attributes. A missing or
    /// non-numeric part becomes 0, because a failed int.TryParse leaves its out value at 0.
    /// </summary>
    public static Version GetVersion(Dictionary<string, string> attributes)
    {
      var major = 0;
      var minor = 0;
      if (attributes.TryGetValue("major_ver", out var majorText))
        int.TryParse(majorText, out major);
      if (attributes.TryGetValue("minor_ver", out var minorText))
        int.TryParse(minorText, out minor);
      return new Version(major, minor);
    }

    public static Version GetVersion(this XmlNode node, string key)
    {
      if (node?.Attributes is null) return new Version();

      Version.TryParse(node.Attributes.GetNamedItem(key)?.InnerText ?? "0.0.0.0", out var version);
      return version ?? new Version();
    }

    public static Version GetVersion(this XmlNode node)
    {
      // Follows the same rule as the dictionary overload but reads the node's attributes, e.g.
      // major_ver="7" with no minor_ver gives 7.0.
      if (node?.Attributes is null) return new Version();

      var majorText = node.Attributes.GetNamedItem("major_ver")?.InnerText ?? "0";
      var minorText = node.Attributes.GetNamedItem("minor_ver")?.InnerText ?? "0";
      if (!int.TryParse(majorText, out var major)) major = 0;
      if (!int.TryParse(minorText, out var minor)) minor = 0;

      return new Version(major, minor);
    }

    private static (double x, double y) Get2Doubles(Dictionary<string, string> attribs, string key, (double, double) defaultValue)
    {
      if (!attribs.TryGetValue(key, out var stringValue)) return defaultValue;
      // Empty pieces are dropped, so "1,,2" still yields (1, 2), while "1,2,3" or a single value
      // falls back to defaultValue.
      var values = stringValue.Split([','], StringSplitOptions.RemoveEmptyEntries);
      if (values == null || values.Length != 2) return defaultValue;
      if (!double.TryParse(values[0] ?? string.Empty, out var x)) return defaultValue;
      if (!double.TryParse(values[1] ?? string.Empty, out var y)) return defaultValue;
      return (x, y);
    }

    public static double GetDouble(this XmlNode node, double defaultValue = 0.0)
    {
      // Uses the current culture's number format, so the decimal separator follows that culture.
      if (!double.TryParse(node?.InnerText ?? string.Empty, out var value)) return defaultValue;
      return value;
    }

    /// <summary>
    /// Reads only the named attribute. A missing attribute arrives as null and yields defaultValue.
    /// </summary>
    public static double GetDouble(this XmlNode node, string key, double defaultValue = 0.0) => GetDouble(node?.Attributes?.GetNamedItem(key), defaultValue);

    public static Guid GetGuid(this XmlNode node, System.Guid defaultValue = new Guid())
    {
      if (!System.Guid.TryParse(node?.InnerText ?? string.Empty, out var guid)) return defaultValue;
      return guid;
    }

    public static Guid GetGuid(this XmlNode node, string key, System.Guid defaultValue = new Guid())
    {
      // Tries a child at the XPath key, then an attribute of that name, and finally the node
      // itself. When neither child nor attribute matches, the node's own text is parsed as the
      // GUID.
      var child = node?.SelectSingleNode(key) ?? node?.Attributes?.GetNamedItem(key) ?? node;
      return GetGuid(child, defaultValue);
    }

    public static bool GetBool(this XmlNode node, bool defaultValue = false)
    {
      if (!bool.TryParse(node?.InnerText ?? string.Empty, out var value)) return defaultValue;
      return value;
    }

    /// <summary>
    /// Unlike GetDouble, a missing attribute falls back to the node's own text rather than straight
    /// to the default.
    /// </summary>
    public static bool GetBool(this XmlNode node, string key, bool defaultValue = false) => GetBool(node?.Attributes?.GetNamedItem(key) ?? node, defaultValue);

    /// <summary>
    /// Defaults to -1 when the text is missing or not an integer.
    /// </summary>
    public static int GetInt(this XmlNode node, int defaultValue = -1)
    {
      if (!int.TryParse(node?.InnerText ?? string.Empty, out var value)) return defaultValue;
      return value;
    }

    /// <summary>
    /// A missing attribute falls back to the node's own text, as GetBool does.
    /// </summary>
    public static int GetInt(this XmlNode node, string key, int defaultValue = -1) => GetInt(node?.Attributes?.GetNamedItem(key) ?? node, defaultValue);

    public static TEnum GetEnum<TEnum>(this XmlNode node, TEnum defaultValue = default) where TEnum : struct
    {
      var value = node?.InnerText ?? string.Empty;
      return GetEnum(value, defaultValue);
    }

    /// <summary>
    /// Reads only the named attribute. A missing one becomes a null node, whose empty text fails to
    /// parse and yields defaultValue.
    /// </summary>
    public static TEnum GetEnum<TEnum>(this XmlNode node, string key, TEnum defaultValue = default) where TEnum : struct => GetEnum(node?.Attributes?.GetNamedItem(key), defaultValue);
    public static TEnum GetEnum<TEnum>(string value, TEnum defaultValue = default) where TEnum : struct
    {
      // Underscores are stripped and case is ignored, so "dock_left" matches a member named
      // DockLeft. Numeric text such as "2" also parses, to the value 2.
      if (!Enum.TryParse<TEnum>(value.Replace("_", ""), ignoreCase: true, out var enumValue))
        return defaultValue;
      return enumValue;
    }

    public static Size GetSize(this XmlNode node, Size defaultValue = default)
    {
      if (node is null)
        return defaultValue;
      // Both parts are parsed as doubles and truncated toward zero, so "24.9,16" gives 24x16.
      var values = (node.InnerText ?? string.Empty).Split([','], StringSplitOptions.RemoveEmptyEntries);
      if (values == null || values.Length != 2) return defaultValue;
      if (!double.TryParse(values[0] ?? string.Empty, out var w)) return defaultValue;
      if (!double.TryParse(values[1] ?? string.Empty, out var h)) return defaultValue;
      return new Size((int)w, (int)h);
    }

    public static PointF GetPointF(this XmlNode node, PointF defaultValue = default)
    {
      if (node is null)
        return defaultValue;
      // Expects exactly two comma-separated floats: "10,20" gives (10, 20), and any other shape
      // gives defaultValue.
      var values = (node.InnerText ?? string.Empty).Split([','], StringSplitOptions.RemoveEmptyEntries);
      if (values == null || values.Length != 2) return defaultValue;
      if (!float.TryParse(values[0] ?? string.Empty, out var x)) return defaultValue;
      if (!float.TryParse(values[1] ?? string.Empty, out var y)) return defaultValue;
      return new PointF(x, y);
    }

    public static RectangleF GetRectangleF(this XmlNode node, RectangleF defaultValue = default)
    {
      if (node is null)
        return defaultValue;
      var values = (node.InnerText ?? string.Empty).Split([','], StringSplitOptions.RemoveEmptyEntries);
      // Takes four floats in the order x, y, width, height, as passed to the RectangleF
      // constructor.
      if (values == null || values.Length != 4) return defaultValue;
      if (!float.TryParse(values[0] ?? string.Empty, out var x)) return defaultValue;
      if (!float.TryParse(values[1] ?? string.Empty, out var y)) return defaultValue;
      if (!float.TryParse(values[2] ?? string.Empty, out var z)) return defaultValue;
      if (!float.TryParse(values[3] ?? string.Empty, out var w)) return defaultValue;
      return new RectangleF(x, y, z, w);
    }
    /// <summary>
    /// Try get the specific node from a parent node
    /// </summary>
    /// <param name="node">Parent node</param>
    /// <param name="key">search path of child node</param>
    /// <param name="childNode">Child node if success</param>
    /// <returns>True if the node has been returned</returns>
    public static bool TryGet(this XmlNode node, string key, out XmlNode childNode)
    {
      // Dereferences node directly, so unlike most helpers here a null node throws.
      childNode = node.SelectSingleNode(key);
      return childNode != null;
    }

    public static IEnumerable<XmlNode> Nodes(this XmlNode node)
    {
      // Returns an empty sequence for a null node. The sequence includes text, comment and other
      // non-element children, not only elements.
      if (node?.ChildNodes is null) return [];
      return node.ChildNodes.OfType<XmlNode>();
    }
    public static IEnumerable<XmlAttribute> Attribs(this XmlNode node)
    {
      if (node?.Attributes is null) return [];
      return node.Attributes.OfType<XmlAttribute>();
    }
    /// <summary>
    /// Moves nodes whose names match the given names, ignoring case, to the front in the order
    /// given; other nodes keep their relative order after them. Each name is handled in reverse and
    /// inserted at index 0, so [c, a, b] with ("a", "b") becomes [b, c, a] and then [a, b, c]. Each
    /// pass removes before inserting, so a name listed twice duplicates nothing.
    /// </summary>
    public static IEnumerable<TNode> InOrder<TNode>(this IEnumerable<TNode> nodes, params string[] ordered) where TNode : XmlNode
    {
      var list = nodes.ToList();
      foreach (var order in ordered.Reverse())
      {
        var newNode = nodes.Where(n => n.Name.Equals(order, StringComparison.OrdinalIgnoreCase));
        list.RemoveAll(x => x.Name.Equals(order, StringComparison.OrdinalIgnoreCase));
        list.InsertRange(0, newNode);
      }
      return list;
    }
    /// <summary>
    /// Runs the action and returns true, so an assignment can sit where a bool expression is
    /// expected.
    /// </summary>
    public static bool Set(Action setter)
    {
      setter();
      return true;
    }

    public static List<XmlNode> GetAll(this XmlNode node)
    {
      // Child nodes come first, then the attributes, all as XmlNode in one list.
      var nodes = node.ChildNodes.OfType<XmlNode>().ToList();
      nodes.AddRange(node?.Attributes?.OfType<XmlNode>() ?? []);
      return nodes;
    }
    private record struct NodeDeserializer<TClass>(string Name, Dictionary<string, Action<TClass>> Setter);
  }
}
