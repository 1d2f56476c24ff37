/*
 * Builds a GeoJSON FeatureCollection with one Point feature per point, in input order. Each
 * feature's properties hold the point's name, description and attributes, and the result is
 * rendered as indented JSON text.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Rhino.Geometry;

namespace Grasshopper2.Components.Standard
{
  internal static class GeoJsonWriter
  {
    public static string Write(IReadOnlyList<ImportedPoint> points)
    {
      var features = new JArray();

      foreach (var point in points)
      {
        var properties = new JObject();

        if (!string.IsNullOrWhiteSpace(point.Name))
        {
          properties["name"] = point.Name;
        }

        if (!string.IsNullOrWhiteSpace(point.Description))
        {
          properties["description"] = point.Description;
        }

        if (point.Attributes is not null)
        {
          foreach (var kv in point.Attributes)
          {
            // Attributes are assigned after name and description, so an attribute keyed "name" or
            // "description" replaces the value set above.
            properties[kv.Key] = kv.Value;
          }
        }

        // The position always has three values in X, Y, Z order, so Z is written even when it is
        // zero.
        var coordinates = new JArray(point.Location.X, point.Location.Y, point.Location.Z);

        var geometry = new JObject
        {
          ["type"] = "Point",
          ["coordinates"] = coordinates
        };

        features.Add(new JObject
        {
          ["type"] = "Feature",
          ["properties"] = properties,
          ["geometry"] = geometry
        });
      }

      var collection = new JObject
      {
        ["type"] = "FeatureCollection",
        ["features"] = features
      };

      return collection.ToString(Formatting.Indented);
    }
  }
}
