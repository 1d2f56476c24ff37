using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Grasshopper2.Components.Standard
{
  /// <summary>
  /// Reads GPS data from text in the GPS eXchange Format (GPX): waypoints (wpt),
  /// track points (trkpt) and route points (rtept). Longitude (lon) becomes
  /// X and latitude (lat) becomes Y, with the elevation element (ele) as Z.
  /// The owning track/route name is surfaced as an attribute.
  /// </summary>
  internal static class GpxReader
  {
    /// <summary>
    /// Scans every element at any depth, so points are found whatever their nesting or namespace;
    /// malformed XML makes Parse throw rather than return a partial list.
    /// </summary>
    public static List<ImportedPoint> Read(string text)
    {
      var result = new List<ImportedPoint>();

      XDocument document = XDocument.Parse(text);
      foreach (XElement element in document.Descendants())
      {
        string kind = element.Name.LocalName;
        if (kind != "wpt" && kind != "rtept" && kind != "trkpt")
          continue;

        string latText = GeoXml.AttributeValue(element, "lat");
        string lonText = GeoXml.AttributeValue(element, "lon");
        // A point missing either lat or lon is skipped instead of being placed at zero.
        if (latText is null || lonText is null)
          continue;

        double lon = CoordinateText.ParseDouble(lonText);
        double lat = CoordinateText.ParseDouble(latText);

        string eleText = GeoXml.ChildValue(element, "ele");
        // A missing or blank elevation becomes Z = 0.
        double alt = string.IsNullOrWhiteSpace(eleText) ? 0 : CoordinateText.ParseDouble(eleText);

        var point = new ImportedPoint(new Rhino.Geometry.Point3d(lon, lat, alt))
        {
          Name = GeoXml.ChildValue(element, "name"),
          Description = GeoXml.ChildValue(element, "desc"),
        };

        // Each extension element becomes an attribute.
        XElement extensions = GeoXml.Child(element, "extensions");
        if (extensions is not null)
        {
          foreach (XElement extension in extensions.Elements())
          {
            // An extension's "name" attribute wins over its element name, which matches the data
            // elements GpxWriter writes, so attributes survive a read after a write.
            string name = GeoXml.AttributeValue(extension, "name") ?? extension.Name.LocalName;
            if (!string.IsNullOrWhiteSpace(name))
              point.AddAttribute(name, extension.Value?.Trim());
          }
        }

        // Gpx.Type and Gpx.Container let GpxWriter put route and track points back into their
        // route or track; waypoints get neither.
        if (kind == "rtept")
        {
          point.AddAttribute("Gpx.Type", "Route");
          string name = ContainerName(element, "rte");
          if (!string.IsNullOrWhiteSpace(name))
            point.AddAttribute("Gpx.Container", name);
        }
        else if (kind == "trkpt")
        {
          point.AddAttribute("Gpx.Type", "Track");
          string name = ContainerName(element, "trk");
          if (!string.IsNullOrWhiteSpace(name))
            point.AddAttribute("Gpx.Container", name);
        }

        result.Add(point);
      }

      return result;
    }

    /// <summary>
    /// The nearest ancestor with the given local name wins; null means there is none or it has no
    /// name child.
    /// </summary>
    private static string ContainerName(XElement point, string containerLocalName)
    {
      // Find the owning route (rte) or track (trk) element.
      foreach (XElement ancestor in point.Ancestors())
      {
        if (ancestor.Name.LocalName == containerLocalName)
          return GeoXml.ChildValue(ancestor, "name");
      }
      return null;
    }
  }
}
