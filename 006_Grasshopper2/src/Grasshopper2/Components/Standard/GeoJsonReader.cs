/*
 * Parses GeoJSON text into points. Read loads the whole text as one JSON token, and Collect walks
 * it recursively. A FeatureCollection visits its features, a Feature hands its properties object
 * down to its geometry, and a GeometryCollection passes the inherited properties on to each
 * member. Only Point and MultiPoint create points, so other geometry types, unknown types and
 * non-object tokens add nothing, and the result can be empty.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Rhino.Geometry;

namespace Grasshopper2.Components.Standard
{
  internal static class GeoJsonReader
  {
    public static List<ImportedPoint> Read(string text)
    {
      var result = new List<ImportedPoint>();

      JToken root;
      // Turning off date parsing keeps date-like strings as plain strings, so property values come
      // back as the text written in the file rather than as reformatted dates.
      using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
      {
        root = JToken.ReadFrom(reader);
        // As in JToken.Parse, any content after the root other than a comment throws.
        while (reader.Read()) { }
      }
      Collect(root, null, result);

      return result;
    }

    private static void Collect(JToken token, JObject properties, List<ImportedPoint> result)
    {
      if (token is not JObject obj)
      {
        return;
      }

      string type = (string) obj["type"];

      switch (type)
      {
        case "FeatureCollection":
          if (obj["features"] is JArray features)
          {
            foreach (var feature in features)
            {
              // Features start with no properties, so one feature's properties never carry over to
              // the next.
              Collect(feature, null, result);
            }
          }
          break;

        case "Feature":
          // A properties value that is not a JSON object, such as null, is treated as having no
          // properties.
          Collect(obj["geometry"], obj["properties"] as JObject, result);
          break;

        case "GeometryCollection":
          if (obj["geometries"] is JArray members)
          {
            foreach (var member in members)
            {
              Collect(member, properties, result);
            }
          }
          break;

        case "Point":
          AddPoint(obj["coordinates"] as JArray, properties, result);
          break;

        case "MultiPoint":
          if (obj["coordinates"] is JArray coordinates)
          {
            foreach (var coordinate in coordinates)
            {
              AddPoint(coordinate as JArray, properties, result);
            }
          }
          break;
      }
    }

    private static void AddPoint(JArray coordinates, JObject properties, List<ImportedPoint> result)
    {
      // Positions with fewer than two numbers are skipped without any message.
      if (coordinates is null || coordinates.Count < 2)
      {
        return;
      }

      // The explicit casts throw when an entry cannot convert to a number, which ends the whole
      // Read.
      double x = (double) coordinates[0];
      double y = (double) coordinates[1];
      // Only the first three values are used: [lon, lat] gives z = 0, and any fourth value is
      // ignored.
      double z = coordinates.Count > 2 ? (double) coordinates[2] : 0.0;

      var point = new ImportedPoint(new Point3d(x, y, z));

      if (properties is not null)
      {
        foreach (var property in properties)
        {
          string key = property.Key;
          // Nested objects or arrays become their JSON text as the attribute value.
          string value = property.Value?.ToString();

          // The name and description keys match in any case, so "Name" or "NAME" sets the point's
          // name, and every other key becomes an attribute.
          if (string.Equals(key, "name", StringComparison.OrdinalIgnoreCase))
          {
            point.Name = value;
            continue;
          }

          if (string.Equals(key, "description", StringComparison.OrdinalIgnoreCase))
          {
            point.Description = value;
            continue;
          }

          point.AddAttribute(key, value);
        }
      }

      result.Add(point);
    }
  }
}
