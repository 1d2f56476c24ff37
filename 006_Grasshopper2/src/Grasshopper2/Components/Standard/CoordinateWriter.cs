/*
 * Turns a list of imported points into text by handing it to the writer for the chosen format.
 * Only the delimited writer uses the delimiter, header flag and culture, and only the LandXml
 * writer uses the units tuple.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Grasshopper2.Doc;

namespace Grasshopper2.Components.Standard {
/// <summary>Serialises imported points into the selected container format.</summary>
internal static class CoordinateWriter {
    public static string Write(
        CoordinateFormat format,
        IReadOnlyList<ImportedPoint> points,
        string delimiter,
        bool includeHeader,
        System.Globalization.CultureInfo culture,
        ValueTuple<string, string, string> landXmlUnits) {
        switch (format) {
        case CoordinateFormat.Kml:
            return KmlWriter.Write(points);
        case CoordinateFormat.GeoJson:
            return GeoJsonWriter.Write(points);
        case CoordinateFormat.Gpx:
            return GpxWriter.Write(points);
        case CoordinateFormat.LandXml:
            // The three unit strings are passed by position, in tuple order.
            return LandXmlWriter.Write(points, landXmlUnits.Item1, landXmlUnits.Item2, landXmlUnits.Item3);
        case CoordinateFormat.Wkt:
            return WktWriter.Write(points);
        // Delimited and any other unlisted format value both end up here.
        default:
            return DelimitedWriter.Write(points, delimiter, includeHeader, culture);
        }
    }
}
}
