/*
 * Downloads Finnish road links inside a bounding box from a WFS endpoint and turns each one into a
 * RoadSegment with a junction key at each end, a category, a direction code, names and an optional
 * height per vertex. Download first builds a speed limit table for each link from a second layer.
 * It then walks the link layer page by page, and both layers are fetched through the same lazy
 * Pages iterator and parsed with GeoJson.ReadFeatures. Segment ids come from a 64-bit FNV-1a hash
 * of the link id, so the same link yields the same id on every download.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;

namespace VectorComponents.Graphs.Geodata
{
  /// <summary>
  /// Digiroad road and street network of Finland, served by the Väylävirasto web feature service
  /// (e.g. layer digiroad:dr_tielinkki_toim_lk), coordinates in EPSG:3067.
  /// </summary>
  internal static class DigiroadClient
  {
    public const string Source = "Digiroad, Finnish Transport Infrastructure Agency (Väylävirasto)";
    public const string Licence = "CC BY 4.0";

    const string Service = "https://avoinapi.vaylapilvi.fi/vaylatiedot/ows";
    const string LinkLayer = "digiroad:dr_tielinkki_toim_lk";
    const string SpeedLayer = "digiroad:dr_nopeusrajoitus";
    const int PageSize = 5000;

    /// <summary>
    /// All links intersecting the bounding box whose link state is 3.
    /// </summary>
    public static RoadSegment[] Download(double minX, double minY, double maxX, double maxY, System.Threading.CancellationToken token)
    {
      // Speeds are fetched first because each link looks up its limit by link_id while the link
      // pages stream in. A link with no entry leaves Speed at 0, since TryGetValue writes the
      // default to its out argument.
      var speeds = Speeds(minX, minY, maxX, maxY, token);
      var result = new List<RoadSegment>();
      foreach (string page in Pages(LinkLayer, minX, minY, maxX, maxY, token))
      {
        foreach (var feature in GeoJson.ReadFeatures(page))
        {
          // Features with any other link_tila value, including a missing one, are dropped before
          // any geometry work.
          if (feature.Text("link_tila") != "3") continue;
          var segment = CreateSegment(feature);
          // CreateSegment returns null when fewer than two distinct usable vertices remain, and
          // such links are skipped.
          if (segment is null) continue;
          speeds.TryGetValue(feature.Text("link_id"), out segment.Speed);
          result.Add(segment);
        }
      }
      return result.ToArray();
    }

    static RoadSegment CreateSegment(GeoJsonFeature feature)
    {
      var points = new List<(double x, double y)>(feature.Coordinates.Count);
      var heights = new List<double>(feature.Coordinates.Count);
      foreach (var coordinate in feature.Coordinates)
      {
        // Vertices with fewer than two values or with a NaN coordinate are dropped instead of
        // failing the whole link.
        if (coordinate.Length < 2 || double.IsNaN(coordinate[0]) || double.IsNaN(coordinate[1])) continue;
        var point = (x: coordinate[0], y: coordinate[1]);
        // Skip consecutive coincident vertices
        if (points.Count > 0)
        {
          var last = points[points.Count - 1];
          if (last.x == point.x && last.y == point.y) continue;
        }
        points.Add(point);
        // A NaN placeholder marks a vertex without a third value, so the whole height array can be
        // rejected later.
        heights.Add(coordinate.Length > 2 ? coordinate[2] : double.NaN);
      }
      if (points.Count < 2) return null;
      var start = points[0];
      var end = points[points.Count - 1];

      string direction;
      // Only codes 3 and 4 get their own letter; any other or missing value maps to B.
      switch (feature.Text("ajosuunta"))
      {
        case "3": direction = "T"; break;
        case "4": direction = "H"; break;
        default: direction = "B"; break;
      }
      string street = feature.Text("tienimi_su");
      // An empty primary name falls back to the second name field; if both are empty, Street stays
      // empty.
      if (street.Length == 0) street = feature.Text("tienimi_ru");
      // Heights is null unless every kept vertex carried a height, so callers get either a full
      // array for every vertex or none.
      return new RoadSegment
      {
        Id = Hash(feature.Text("link_id")),
        JunctionStart = RoadSegment.JunctionKey(start.x, start.y),
        JunctionEnd = RoadSegment.JunctionKey(end.x, end.y),
        Category = Categorise(feature.Text("linkkityyp"), feature.Text("toiminn_lk")),
        Direction = direction,
        Street = street,
        RoadNumber = feature.Text("tienumero"),
        Authority = AuthorityName(feature.Text("hallinn_lk")),
        FunctionalClass = feature.Text("toiminn_lk"),
        Points = points.ToArray(),
        Heights = heights.Any(double.IsNaN) ? null : heights.ToArray()
      };
    }

    static RoadCategory Categorise(string linkType, string functionalClass)
    {
      switch (linkType)
      {
        case "1": case "4": case "6": return RoadCategory.Motorway;
        case "8": return RoadCategory.CyclePath;
        case "9": return RoadCategory.Footpath;
        case "11": case "7": return RoadCategory.CarPark;
        case "21": return RoadCategory.Ferry;
        case "2": case "3": case "5":
          // Link types 2, 3 and 5 are split by functional class: classes 1 to 3 give MainRoad, and
          // anything else, including empty, gives Street.
          return functionalClass == "1" || functionalClass == "2" || functionalClass == "3"
              ? RoadCategory.MainRoad : RoadCategory.Street;
        default: return RoadCategory.Other;
      }
    }

    static string AuthorityName(string code)
    {
      switch (code)
      {
        case "1": return "National";
        case "2": return "Municipal";
        case "3": return "Private";
        default: return "Other";
      }
    }

    /// <summary>
    /// Posted speed limit of each road link; overlapping limits resolve to the longest one.
    /// </summary>
    static Dictionary<string, byte> Speeds(double minX, double minY, double maxX, double maxY, System.Threading.CancellationToken token)
    {
      var lengths = new Dictionary<string, Dictionary<byte, double>>(StringComparer.Ordinal);
      foreach (string page in Pages(SpeedLayer, minX, minY, maxX, maxY, token))
      {
        foreach (var feature in GeoJson.ReadFeatures(page))
        {
          string linkId = feature.Text("link_id");
          byte limit;
          // Features with an empty link id, a limit that is not a number or is out of byte range,
          // or a limit of 0 add nothing.
          if (linkId.Length == 0 || !byte.TryParse(feature.Text("arvo"), out limit) || limit == 0) continue;
          // The length is the absolute span between the two measures, at least 0.001 so that a
          // zero-length piece still counts. Math.Max passes a NaN through, and the next line
          // replaces it with 1.
          double length = Math.Max(0.001, Math.Abs(GeoHttp.Number(feature.Text("loppu_m")) - GeoHttp.Number(feature.Text("alku_m"))));
          if (double.IsNaN(length)) length = 1;
          if (!lengths.TryGetValue(linkId, out var perLimit)) lengths[linkId] = perLimit = new Dictionary<byte, double>();
          perLimit.TryGetValue(limit, out double covered);
          perLimit[limit] = covered + length;
        }
      }
      var result = new Dictionary<string, byte>(StringComparer.Ordinal);
      foreach (var link in lengths)
        result[link.Key] = link.Value.OrderByDescending(p => p.Value).ThenBy(p => p.Key).First().Key;
      return result;
    }

    static IEnumerable<string> Pages(string layer, double minX, double minY, double maxX, double maxY, System.Threading.CancellationToken token)
    {
      string bbox = string.Join(",", GeoHttp.Format(minX), GeoHttp.Format(minY), GeoHttp.Format(maxX), GeoHttp.Format(maxY));
      // Requests are made lazily as the caller enumerates, each asking for PageSize features from
      // an offset that grows by PageSize.
      for (int start = 0; ; start += PageSize)
      {
        string url = Service + "?service=WFS&version=2.0.0&request=GetFeature" +
            "&typeNames=" + layer + string.Format("&outputFormat=application/json&count={0}&startIndex={1}&bbox={2},EPSG:3067", PageSize, start, bbox);
        string page = GeoHttp.GetString(url, token);
        yield return page;
        // A page with fewer than PageSize features is taken as the last one. When the total is an
        // exact multiple of PageSize, one more request returns the empty tail.
        if (GeoJson.CountFeatures(page) < PageSize) break;
      }
    }

    /// <summary>
    /// FNV-1a hash of a feature key, used as the segment id.
    /// </summary>
    static long Hash(string text)
    {
      // These are the standard 64-bit FNV-1a offset basis and prime. The cast to long keeps all 64
      // bits, so large hashes become negative ids.
      ulong hash = 14695981039346656037ul;
      foreach (byte b in System.Text.Encoding.UTF8.GetBytes(text))
      {
        hash ^= b;
        hash *= 1099511628211ul;
      }
      return (long)hash;
    }
  }
}
