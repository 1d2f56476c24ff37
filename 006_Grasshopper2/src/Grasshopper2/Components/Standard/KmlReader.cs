/*
 * Parses KML as an XML document and creates one ImportedPoint for each coordinate tuple of each
 * Point found under each Placemark. Malformed XML makes XDocument.Parse throw, and the exception
 * passes to the caller. Every point from one placemark shares that placemark's name, description
 * and ExtendedData pairs.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Rhino.Geometry;

namespace Grasshopper2.Components.Standard;

/// <summary>
///   Reads point placemarks from KML content.
/// </summary>
internal static class KmlReader
{
  public static List<ImportedPoint> Read(string text)
  {
    var points = new List<ImportedPoint>();
    var document = XDocument.Parse(text);

    foreach (var placemark in GeoXml.Descendants(document, "Placemark"))
    {
      string name = GeoXml.ChildValue(placemark, "name");
      string description = GeoXml.ChildValue(placemark, "description");
      // Extended data is read once per placemark and copied onto each of its points.
      var extendedData = ReadExtendedData(placemark);

      foreach (var pointElement in GeoXml.Descendants(placemark, "Point"))
      {
        string coordinates = GeoXml.ChildValue(pointElement, "coordinates");
        if (string.IsNullOrWhiteSpace(coordinates))
        {
          continue;
        }

        // KML allows several coordinate tuples in one element.
        foreach (string tuple in coordinates.Split(new[] { ' ', '\t', '\n', '\r' },
                   System.StringSplitOptions.RemoveEmptyEntries))
        {
          // Tuples are longitude,latitude[,altitude], which map to X, Y and Z. For example,
          // "4.9,52.3,10" gives (4.9, 52.3, 10), while "4.9,52.3" gives Z 0. A tuple with a single
          // value is skipped.
          var parts = tuple.Split(',');
          if (parts.Length < 2)
          {
            continue;
          }

          double x = CoordinateText.ParseDouble(parts[0]);
          double y = CoordinateText.ParseDouble(parts[1]);
          double z = parts.Length > 2 ? CoordinateText.ParseDouble(parts[2]) : 0.0;

          var point = new ImportedPoint(new Point3d(x, y, z))
          {
            Name = name,
            Description = description
          };
          foreach (var pair in extendedData)
          {
            point.AddAttribute(pair.Key, pair.Value);
          }

          points.Add(point);
        }
      }
    }

    return points;
  }

  /// <summary>
  /// Data entries take their key from the name attribute and their value from a value child,
  /// falling back to the element's own trimmed text. SimpleData entries use the name attribute and
  /// their text. Descendants searches all depths, so SimpleData nested under schema data is found,
  /// and entries without a name are dropped.
  /// </summary>
  static List<System.Collections.Generic.KeyValuePair<string, string>> ReadExtendedData(XElement placemark)
  {
    var pairs = new List<System.Collections.Generic.KeyValuePair<string, string>>();
    var extended = GeoXml.Descendant(placemark, "ExtendedData");
    if (extended is null)
    {
      return pairs;
    }

    foreach (var child in extended.Descendants())
    {
      string localName = child.Name.LocalName;
      if (localName == "Data")
      {
        string? key = GeoXml.AttributeValue(child, "name");
        string? value = GeoXml.ChildValue(child, "value");
        if (value is null)
        {
          value = child.Value?.Trim();
        }

        if (!string.IsNullOrWhiteSpace(key))
        {
          pairs.Add(new System.Collections.Generic.KeyValuePair<string, string>(key, value));
        }
      }
      else if (localName == "SimpleData")
      {
        string? key = GeoXml.AttributeValue(child, "name");
        if (!string.IsNullOrWhiteSpace(key))
        {
          pairs.Add(new System.Collections.Generic.KeyValuePair<string, string>(key, child.Value?.Trim()));
        }
      }
    }

    return pairs;
  }
}
