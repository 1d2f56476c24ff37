/*
 * Builds a GPX 1.1 document from imported points, placing each point by its Gpx.Type attribute.
 * Waypoints come first, then one rte per distinct route container, then one trk per distinct track
 * container, with groups in order of first appearance. BuildPoint writes coordinates and any other
 * attributes as extension data, and GeoXml.Render produces the final text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Grasshopper2.Components.Standard
{
  /// <summary>
  /// Writes points to the GPS eXchange Format (GPX 1.1). Points that came from a GPX
  /// file are written back in their own place (waypoint, or route/track point inside
  /// its route/track). Other points are written as waypoints.
  /// </summary>
  internal static class GpxWriter
  {
    public static string Write(IReadOnlyList<ImportedPoint> points)
    {
      XNamespace ns = "http://www.topografix.com/GPX/1/1";

      var gpx = new XElement(ns + "gpx", new XAttribute("version", "1.1"), new XAttribute("creator", "Grasshopper2"));

      foreach (ImportedPoint point in points)
      {
        if (TypeOf(point) == "Waypoint")
          gpx.Add(BuildPoint(ns, "wpt", point));
      }

      foreach (KeyValuePair<string, List<ImportedPoint>> group in GroupByContainer(points, "Route"))
      {
        var route = new XElement(ns + "rte");
        // A blank key means the points had no container name, so the rte gets no name element.
        if (!string.IsNullOrWhiteSpace(group.Key))
          route.Add(new XElement(ns + "name", group.Key));
        foreach (ImportedPoint point in group.Value)
          route.Add(BuildPoint(ns, "rtept", point));
        gpx.Add(route);
      }

      foreach (KeyValuePair<string, List<ImportedPoint>> group in GroupByContainer(points, "Track"))
      {
        var track = new XElement(ns + "trk");
        if (!string.IsNullOrWhiteSpace(group.Key))
          track.Add(new XElement(ns + "name", group.Key));
        // All of a track's points go into one trkseg.
        var segment = new XElement(ns + "trkseg");
        foreach (ImportedPoint point in group.Value)
          segment.Add(BuildPoint(ns, "trkpt", point));
        track.Add(segment);
        gpx.Add(track);
      }

      return GeoXml.Render(gpx);
    }

    /// <summary>
    /// Matching ignores case, so "route" gives Route, while a missing value or one like "Stop"
    /// gives Waypoint.
    /// </summary>
    private static string TypeOf(ImportedPoint point)
    {
      string kind = FindAttribute(point, "Gpx.Type");
      if (string.Equals(kind, "Route", StringComparison.OrdinalIgnoreCase))
        return "Route";
      if (string.Equals(kind, "Track", StringComparison.OrdinalIgnoreCase))
        return "Track";
      return "Waypoint";
    }

    /// <summary>
    /// The dictionary finds a group quickly and the list keeps first-seen order; containers A, B, A
    /// give groups A (two points) then B (one point).
    /// </summary>
    private static List<KeyValuePair<string, List<ImportedPoint>>> GroupByContainer(IReadOnlyList<ImportedPoint> points, string type)
    {
      var groups = new List<KeyValuePair<string, List<ImportedPoint>>>();
      var index = new Dictionary<string, List<ImportedPoint>>();
      foreach (ImportedPoint point in points)
      {
        if (TypeOf(point) != type)
          continue;
        // A missing container becomes the empty string, so all unnamed points of this type share
        // one group.
        string container = FindAttribute(point, "Gpx.Container") ?? string.Empty;
        if (!index.TryGetValue(container, out List<ImportedPoint> list))
        {
          list = new List<ImportedPoint>();
          index[container] = list;
          groups.Add(new KeyValuePair<string, List<ImportedPoint>>(container, list));
        }
        list.Add(point);
      }
      return groups;
    }

    private static XElement BuildPoint(XNamespace ns, string localName, ImportedPoint point)
    {
      // Y is written as latitude and X as longitude, the same mapping GpxReader uses.
      var element = new XElement(
        ns + localName,
        new XAttribute("lat", CoordinateText.FormatDouble(point.Location.Y)),
        new XAttribute("lon", CoordinateText.FormatDouble(point.Location.X)));

      // Elevation is always written, even when Z is 0.
      element.Add(new XElement(ns + "ele", CoordinateText.FormatDouble(point.Location.Z)));

      if (!string.IsNullOrWhiteSpace(point.Name))
        element.Add(new XElement(ns + "name", point.Name));
      if (!string.IsNullOrWhiteSpace(point.Description))
        element.Add(new XElement(ns + "desc", point.Description));

      XElement extensions = null;
      if (point.Attributes is not null)
      {
        foreach (KeyValuePair<string, string> pair in point.Attributes)
        {
          // These two keys are expressed by where the point is placed, so they are not repeated as
          // data.
          if (pair.Key == "Gpx.Type" || pair.Key == "Gpx.Container")
            continue;
          // Created lazily so a point with no other attributes gets no empty extensions element.
          if (extensions is null)
            extensions = new XElement(ns + "extensions");
          // GpxReader takes the name attribute as the attribute key, so these entries read back
          // under the same keys.
          extensions.Add(new XElement(ns + "data", new XAttribute("name", pair.Key), pair.Value ?? string.Empty));
        }
      }
      if (extensions is not null)
        element.Add(extensions);

      return element;
    }

    /// <summary>
    /// Returns the first matching value, or null when Attributes is null or has no such key.
    /// </summary>
    private static string FindAttribute(ImportedPoint point, string key)
    {
      if (point.Attributes is not null)
      {
        foreach (KeyValuePair<string, string> pair in point.Attributes)
        {
          if (pair.Key == key)
            return pair.Value;
        }
      }
      return null;
    }
  }
}
