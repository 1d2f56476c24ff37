/*
 * Builds a KML 2.2 document with one Placemark per point. Name, description and ExtendedData are
 * written only when present, followed by a Point with X,Y,Z coordinates. Attributes are written as
 * Data name and value pairs, the form KmlReader reads back. A null attribute value is written as
 * an empty string.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Grasshopper2.Components.Standard;

/// <summary>
///   Writes points as KML document content.
/// </summary>
internal static class KmlWriter
{
  public static string Write(IReadOnlyList<ImportedPoint> points)
  {
    XNamespace ns = "http://www.opengis.net/kml/2.2";
    var document = new XElement(ns + "Document");

    foreach (var point in points)
    {
      var placemark = new XElement(ns + "Placemark");

      if (!string.IsNullOrWhiteSpace(point.Name))
      {
        placemark.Add(new XElement(ns + "name", point.Name));
      }

      if (!string.IsNullOrWhiteSpace(point.Description))
      {
        placemark.Add(new XElement(ns + "description", point.Description));
      }

      if (point.Attributes is not null && point.Attributes.Count > 0)
      {
        var extended = new XElement(ns + "ExtendedData");
        foreach (var pair in point.Attributes)
        {
          extended.Add(new XElement(ns + "Data",
            new XAttribute("name", pair.Key),
            new XElement(ns + "value", pair.Value ?? string.Empty)));
        }

        placemark.Add(extended);
      }

      // All three components are always written, even when Z is zero.
      string coordinates =
        CoordinateText.FormatDouble(point.Location.X) + "," +
        CoordinateText.FormatDouble(point.Location.Y) + "," +
        CoordinateText.FormatDouble(point.Location.Z);

      placemark.Add(new XElement(ns + "Point",
        new XElement(ns + "coordinates", coordinates)));

      document.Add(placemark);
    }

    // All placemarks sit in a single Document inside the kml root.
    var root = new XElement(ns + "kml", document);
    return GeoXml.Render(root);
  }
}
