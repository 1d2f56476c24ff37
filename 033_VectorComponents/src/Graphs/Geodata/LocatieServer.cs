using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace VectorComponents.Graphs.Geodata
{
    // Finds a place with PDOK Locatieserver 3.1, returning its RD location.
    internal static class LocatieServer
    {
        const string Service = "https://api.pdok.nl/bzk/locatieserver/search/v3_1/free";
        /// <summary>
        /// Matches two decimal numbers separated by a comma, a semicolon or whitespace, with no
        /// exponents.
        /// </summary>
        static readonly Regex NumberPair = new Regex(@"^\s*(-?\d+(?:\.\d+)?)\s*[,;\s]\s*(-?\d+(?:\.\d+)?)\s*$");
        static readonly Regex Point = new Regex(@"POINT\(\s*(-?[\d.]+)\s+(-?[\d.]+)\s*\)");
        static readonly Regex DutchPostalCode = new Regex(@"\b(\d{4})\s+([A-Za-z]{2})\b");

        // Either "x, y" in RD coordinates (Rijksdriehoek) or a place name, e.g. "Utrecht Centraal".
        public static bool Find(string query, CancellationToken token, out (double X, double Y) location, out string name)
        {
            location = default((double X, double Y));
            name = string.Empty;
            if (string.IsNullOrWhiteSpace(query)) return false;

            var direct = NumberPair.Match(query);
            if (direct.Success)
            {
                double a = double.Parse(direct.Groups[1].Value, CultureInfo.InvariantCulture);
                double b = double.Parse(direct.Groups[2].Value, CultureInfo.InvariantCulture);
                // Plain RD coordinates are above 7000 m in the Netherlands, so treat a pair of large numbers as RD.
                // Otherwise it is latitude/longitude in WGS84.
                if (Math.Abs(a) > 1000 && Math.Abs(b) > 1000) location = (a, b);
                else location = RdCoordinates.FromWgs84(Math.Max(a, b), Math.Min(a, b));
                name = query.Trim();
                return true;
            }

            // Dutch postal codes are sent as "1234AB".
            var normalized = DutchPostalCode.Replace(query.Trim(), m => m.Groups[1].Value + m.Groups[2].Value.ToUpperInvariant());
            var response = GeoHttp.ParseJson(GeoHttp.GetString(Service + "?q=" + Uri.EscapeDataString(normalized)
                + "&rows=1&fl=weergavenaam,centroide_rd", token));
            // The docs array's first element is normally named "item". If not, the first child is
            // used.
            var doc = GeoHttp.Child(GeoHttp.Child(GeoHttp.Child(response, "response"), "docs"), "item")
                ?? GeoHttp.Child(GeoHttp.Child(response, "response"), "docs")?.Elements().FirstOrDefault();
            if (doc == null) return false;
            var match = Point.Match(GeoHttp.Text(doc, "centroide_rd"));
            if (!match.Success) return false;
            location = (double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture),
                        double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
            name = GeoHttp.Text(doc, "weergavenaam");
            return true;
        }
    }
}
