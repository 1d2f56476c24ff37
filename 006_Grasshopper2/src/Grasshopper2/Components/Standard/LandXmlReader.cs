/*
 * Reads each CgPoint's text as northing, easting and optional elevation, then swaps the first two
 * so that X is easting and Y is northing. Points with fewer than two values are skipped.
 * ReadLinearUnit supplies the declared unit for the importer's mismatch remark. LandXmlUnits maps
 * Rhino unit systems onto LandXML unit names.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Rhino.Geometry;

namespace Grasshopper2.Components.Standard;

/// <summary>
///   Reads survey points from LandXML content.
/// </summary>
internal static class LandXmlReader
{
  public static List<ImportedPoint> Read(string text)
  {
    var points = new List<ImportedPoint>();
    var document = XDocument.Parse(text);

    foreach (var element in GeoXml.Descendants(document, "CgPoint"))
    {
      string value = element.Value ?? string.Empty;
      // For example, "5000.0 1200.5 12.3" becomes Point3d(1200.5, 5000.0, 12.3), and with only two
      // values elevation is 0.
      var parts = value.Split(new[] { ' ', '\t', '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length < 2)
      {
        continue;
      }

      // LandXML stores coordinates as Northing Easting (Y X), and optionally Z.
      double northing = CoordinateText.ParseDouble(parts[0]);
      double easting = CoordinateText.ParseDouble(parts[1]);
      double elevation = parts.Length > 2 ? CoordinateText.ParseDouble(parts[2]) : 0.0;

      string? name = GeoXml.AttributeValue(element, "name");
      // The code attribute is preferred, and desc is used only when code is absent.
      string? description = GeoXml.AttributeValue(element, "code") ??
                            GeoXml.AttributeValue(element, "desc");

      points.Add(new ImportedPoint(new Point3d(easting, northing, elevation))
      {
        Name = name,
        Description = description
      });
    }

    return points;
  }

  /// <summary>
  ///   Reads the linear unit declared by the file, if any.
  /// </summary>
  public static string? ReadLinearUnit(string text)
  {
    // Any parse failure, a missing Units element or no linearUnit yields null rather than an
    // exception.
    try
    {
      var units = GeoXml.Descendant(XDocument.Parse(text).Root!, "Units");
      if (units is null)
      {
        return null;
      }

      // The first child of Units that has a linearUnit attribute wins, for example <Metric
      // linearUnit="meter">.
      foreach (var system in units.Elements())
      {
        var value = GeoXml.AttributeValue(system, "linearUnit");
        if (!string.IsNullOrWhiteSpace(value))
        {
          return value;
        }
      }
    }
    catch
    {
      // Unit detection is best-effort only.
    }

    return null;
  }
}

/// <summary>
///   Maps the active document units onto the LandXML unit vocabulary.
/// </summary>
internal static class LandXmlUnits
{
  public static (string unitsElement, string linearUnit, string areaUnit) ForActiveDocument()
  {
    // Without an active document, meters are assumed.
    var units = Rhino.RhinoDoc.ActiveDoc?.ModelUnitSystem ?? Rhino.UnitSystem.Meters;
    return For(units);
  }

  public static (string unitsElement, string linearUnit, string areaUnit) For(Rhino.UnitSystem system)
  {
    // The area unit is square metre for every metric system and square foot for every imperial
    // one. Unlisted systems fall back to meter.
    switch (system)
    {
      case Rhino.UnitSystem.Millimeters:
        return ("Metric", "millimeter", "squareMeter");
      case Rhino.UnitSystem.Centimeters:
        return ("Metric", "centimeter", "squareMeter");
      case Rhino.UnitSystem.Meters:
        return ("Metric", "meter", "squareMeter");
      case Rhino.UnitSystem.Kilometers:
        return ("Metric", "kilometer", "squareMeter");
      case Rhino.UnitSystem.Inches:
        return ("Imperial", "inch", "squareFoot");
      case Rhino.UnitSystem.Feet:
        return ("Imperial", "foot", "squareFoot");
      case Rhino.UnitSystem.Miles:
        return ("Imperial", "mile", "squareFoot");
      default:
        return ("Metric", "meter", "squareMeter");
    }
  }
}
