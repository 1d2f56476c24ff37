/*
 * Picks a coordinate file format from the path's extension and falls back to looking at the text
 * when the extension is xml or not recognised. Detect maps known extensions directly, sends "xml"
 * to SniffXml, and sends everything else to SniffUnknown, which can itself hand off to SniffXml.
 */
using System.IO;

namespace Grasshopper2.Components.Standard {

/// <summary>Container-first detection: filename plus a sniff fallback.</summary>
internal static class CoordinateFormatDetector {
    public static CoordinateFormat Detect(string path, string content) {
        // The extension is lowercased without its dot, so "Survey.GeoJSON" gives "geojson"; a null
        // result becomes an empty string and reaches the default branch.
        string extension = (Path.GetExtension(path) ?? string.Empty)
            .TrimStart('.')
            .ToLowerInvariant();
        switch (extension) {
        case "csv":
        case "txt":
        case "tsv":
        case "dat":
        case "xyz":
            return CoordinateFormat.Delimited;
        case "geojson":
        case "json":
            return CoordinateFormat.GeoJson;
        case "kml":
            return CoordinateFormat.Kml;
        case "gpx":
            return CoordinateFormat.Gpx;
        case "wkt":
            return CoordinateFormat.Wkt;
        case "xml":
            return SniffXml(content);
        default:
            return SniffUnknown(content);
        }
    }

    /// <summary>
    /// A case-insensitive substring search in the order gpx, landxml, kml, so a text containing
    /// both "&lt;gpx" and "&lt;kml" is Gpx. Empty content and text with no match both give Kml.
    /// </summary>
    static CoordinateFormat SniffXml(string content) {
        if (string.IsNullOrEmpty(content)) {
            return CoordinateFormat.Kml;
        }
        string lower = content.ToLowerInvariant();
        if (lower.Contains("<gpx")) {
            return CoordinateFormat.Gpx;
        }
        if (lower.Contains("<landxml")) {
            return CoordinateFormat.LandXml;
        }
        if (lower.Contains("<kml")) {
            return CoordinateFormat.Kml;
        }
        return CoordinateFormat.Kml;
    }

    /// <summary>
    /// Blank text gives Delimited, a leading brace or bracket gives GeoJson, and a leading angle
    /// bracket goes to the XML check. "POINT" anywhere, in any case, gives Wkt, and everything else
    /// is Delimited.
    /// </summary>
    static CoordinateFormat SniffUnknown(string content) {
        if (string.IsNullOrWhiteSpace(content)) {
            return CoordinateFormat.Delimited;
        }
        string trimmed = content.TrimStart();
        if (trimmed.StartsWith("{") || trimmed.StartsWith("[")) {
            return CoordinateFormat.GeoJson;
        }
        if (trimmed.StartsWith("<")) {
            return SniffXml(content);
        }
        if (trimmed.ToUpperInvariant().Contains("POINT")) {
            return CoordinateFormat.Wkt;
        }
        return CoordinateFormat.Delimited;
    }
}
}
