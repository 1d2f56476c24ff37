/*
 * Builds a LandXML 1.2 root with an optional Units element and one CgPoints group that holds a
 * CgPoint per point. Coordinates are written Y, X, Z, the order LandXmlReader swaps back. Names go
 * in the name attribute and descriptions in desc, which the reader uses when no code attribute is
 * present.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Grasshopper2.Components.Standard;

/// <summary>
///   Writes points as LandXML document content.
/// </summary>
internal static class LandXmlWriter
{
  public static string Write(IReadOnlyList<ImportedPoint> points, string unitsElement, string linearUnit,
    string areaUnit)
  {
    XNamespace ns = "http://www.landxml.org/schema/LandXML-1.2";
    var root = new XElement(ns + "LandXML", new XAttribute("version", "1.2"));

    // Units are written only when a linear unit is given, with a blank system defaulting to Metric
    // and a blank area unit to squareMeter.
    if (!string.IsNullOrWhiteSpace(linearUnit))
    {
      string systemName = string.IsNullOrWhiteSpace(unitsElement) ? "Metric" : unitsElement;
      root.Add(new XElement(ns + "Units",
        new XElement(ns + systemName,
          new XAttribute("linearUnit", linearUnit),
          new XAttribute("areaUnit",
            string.IsNullOrWhiteSpace(areaUnit) ? "squareMeter" : areaUnit))));
    }

    var group = new XElement(ns + "CgPoints", new XAttribute("name", "Points"));
    foreach (var point in points)
    {
      string coordinates =
        // LandXML stores Northing (Y) before Easting (X).
        CoordinateText.FormatDouble(point.Location.Y) + " " +
        CoordinateText.FormatDouble(point.Location.X) + " " +
        CoordinateText.FormatDouble(point.Location.Z);

      // Z is always written, so reading the file back gives three values per point.
      var element = new XElement(ns + "CgPoint", coordinates);
      if (!string.IsNullOrWhiteSpace(point.Name))
      {
        element.Add(new XAttribute("name", point.Name));
      }

      if (!string.IsNullOrWhiteSpace(point.Description))
      {
        element.Add(new XAttribute("desc", point.Description));
      }

      group.Add(element);
    }

    root.Add(group);

    return GeoXml.Render(root);
  }
}
