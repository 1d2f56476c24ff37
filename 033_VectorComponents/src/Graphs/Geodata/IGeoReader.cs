/*
 * Extracts GeoJSON features, with their properties as strings and their coordinates as one double
 * array per point. It does this by walking the XML view of the JSON produced by the built-in JSON
 * reader. ReadFeatures tracks the chain of element names from the root and uses the position in
 * that chain to decide whether text is a property value or a coordinate. CountFeatures gives a
 * count by plain text search instead of parsing.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

namespace VectorComponents.Graphs.Geodata
{
    // A GeoJSON feature with text properties and geometry coordinates (one array per point).
    internal sealed class GeoJsonFeature
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>(System.StringComparer.Ordinal);
        public List<double[]> Coordinates { get; } = new List<double[]>();

        /// <summary>
        /// A missing key gives an empty string, so callers need not check for absence.
        /// </summary>
        public string Text(string key) => Properties.TryGetValue(key, out string value) ? value.Trim() : string.Empty;
    }

    internal static class GeoJson
    {
        // Reads GeoJSON features with a streaming reader.
        public static List<GeoJsonFeature> ReadFeatures(string json)
        {
            var features = new List<GeoJsonFeature>();
            var path = new List<string>();
            GeoJsonFeature feature = null;
            var coordinates = new List<double>();
            int coordinateDepth = -1;   // depth of the point array being read
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json),
                System.Xml.XmlDictionaryReaderQuotas.Max))
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Keys that are not valid XML names arrive as item elements with an
                            // item attribute. Array entries have no such attribute and keep the
                            // name item.
                            string name = reader.LocalName == "item" ? reader.GetAttribute("item") ?? "item" : reader.LocalName;
                            // Empty elements produce no end node, so pushing them would leave the
                            // path one level too deep.
                            if (!reader.IsEmptyElement)
                            {
                                path.Add(name);
                                // A path of root, features, item means each entry of the top-level
                                // features array starts a new feature.
                                if (path.Count == 3 && path[1] == "features") feature = new GeoJsonFeature();
                            }
                            break;
                        case XmlNodeType.Text:
                            if (feature != null && path.Count >= 5 && path[1] == "features")
                            {
                                // At depth 5 the path is root, features, item, properties, key, so
                                // the text is that property's value.
                                if (path.Count == 5 && path[3] == "properties")
                                    feature.Properties[path[4]] = reader.Value;
                                else if (path.Count > 5 && path[3] == "geometry" && path[4] == "coordinates")
                                {
                                    coordinates.Add(GeoHttp.Number(reader.Value));
                                    // For a Point the numbers sit one level below coordinates, so
                                    // the point ends when coordinates itself ends. For a
                                    // LineString they sit one level deeper, so the end of each
                                    // inner array completes a point.
                                    coordinateDepth = path.Count - 1;   // the array whose end element completes the point
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (path.Count == coordinateDepth && coordinates.Count > 0)
                            {
                                feature?.Coordinates.Add(coordinates.ToArray());
                                coordinates.Clear();
                            }
                            if (path.Count == 3 && path[1] == "features" && feature != null)
                            {
                                features.Add(feature);
                                feature = null;
                            }
                            // The pop comes after the checks above, which rely on the path still
                            // including the element that is ending.
                            path.RemoveAt(path.Count - 1);
                            break;
                    }
                }
            }
            return features;
        }

        public static int CountFeatures(string json)
        {
            int count = 0;
            // Counts occurrences of the quoted key without parsing. This equals the number of
            // features only when that text appears once per feature and nowhere else.
            for (int index = json.IndexOf("\"properties\"", System.StringComparison.Ordinal);
                index >= 0; index = json.IndexOf("\"properties\"", index + 1, System.StringComparison.Ordinal))
                count++;
            return count;
        }
    }
}
