/*
 * Extension helpers that write colours, numbers, points, enum names and references as SVG XML
 * attributes or CSS text, formatting fractional numbers with the invariant culture.
 */
using Eto.Drawing;
using System;
using System.Xml;

namespace Grasshopper.UI.Icon.Vector;

internal static class SvgExtensionMethods
{
  public static void SetColour(this XmlElement node, Kel colour, string name, string alphaName = null)
  {
    SetColour(node, colour.Value, name, alphaName);
  }
  /// <summary>
  /// Writes the hex text, then a separate opacity attribute only if alpha is not exactly 1.0. The
  /// opacity name defaults to name plus '-opacity', so 'fill' gives 'fill-opacity', and a blank
  /// name suppresses it. Alpha keeps at most three decimals, so 0.33333 becomes '0.333'.
  /// </summary>
  public static void SetColour(this XmlElement node, Color colour, string name, string alphaName = null)
  {
    node.SetAttribute(name, colour.ToHex(false) ?? "");

    if (colour.A.Equals(1.0f))
      return;

    alphaName ??= name + "-opacity";
    if (!string.IsNullOrWhiteSpace(alphaName))
      node.SetAttribute(alphaName, FormattableString.Invariant($"{colour.A:0.###}"));
  }
  public static string ToCssValues(this Kel colour, string rgbName, string alphaName)
  {
    return ToCssValues(colour.Value, rgbName, alphaName);
  }

  /// <summary>
  /// Outputs a CSS-friendly piece of text.
  /// </summary>
  public static string ToCssValues(this Color colour, string rgbName, string alphaName)
  {
    if (colour.A.Equals(1.0f))
      return $"{rgbName}:{colour.ToHex(false)};";

    return FormattableString.Invariant($"{rgbName}:{colour.ToHex(false)}; {alphaName}:{colour.A:0.###};");
  }

  public static void SetNumber(this XmlElement node, int number, string name)
  {
    node.SetAttribute(name, $"{number}");
  }
  /// <summary>
  /// Keeps at most five decimals with the invariant culture, so 1.234567 becomes '1.23457' and 2.0
  /// becomes '2'.
  /// </summary>
  public static void SetNumber(this XmlElement node, float number, string name)
  {
    node.SetAttribute(name, FormattableString.Invariant($"{number:0.#####}"));
  }
  public static void SetNumber(this XmlElement node, Nem number, string name)
  {
    node.SetAttribute(name, FormattableString.Invariant($"{number.Value:0.#####}"));
  }

  public static void SetPoint(this XmlElement node, Dot point, string xName, string yName)
  {
    SetPoint(node, point.Value, xName, yName);
  }
  public static void SetPoint(this XmlElement node, PointF point, string xName, string yName)
  {
    SetNumber(node, point.X, xName);
    SetNumber(node, point.Y, yName);
  }

  /// <summary>
  /// Writes the enum member name in lower case.
  /// </summary>
  public static void SetFlag<T>(this XmlElement node, T value, string name) where T : Enum
  {
    var str = value.ToString().ToLowerInvariant();
    node.SetAttribute(name, str);
  }

  /// <summary>
  /// Produces an SVG reference such as 'url(#grad1)' to an element id.
  /// </summary>
  public static void SetRef(this XmlElement node, string name, string url)
  {
    node.SetAttribute(name, "url(#" + url + ")");
  }
}
