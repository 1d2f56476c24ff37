using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace VectorComponents.Graphs.Geodata;

// What the Dutch road dataset is, the reading of its vocabulary, and its HTTP access. The tiling
// and the on-disk cache live in RoadNetwork, which is the single entry point for fetching.
static class NwbClient
{
  public const string Source = "Nationaal Wegenbestand, Rijkswaterstaat";
  public const string Licence = "CC0 1.0 Universal";
  public const string Attribution = "Nationaal Wegenbestand, Rijkswaterstaat (CC0)";

  const string Service = "https://service.pdok.nl/rws/nationaal-wegenbestand-wegen/wfs/v1_0";
  const int PageSize = 1000;

  // NWB carries a code for the authority that owns each road. The colour is what tells a
  // national and a municipal road apart at a glance; this only names the group.
  static string AuthorityName(string code)
  {
    switch (code)
    {
      case "R": return "National";
      case "P": return "Provincial";
      case "G": return "Municipal";
      case "W": return "Water Board";
      default: return "Other";
    }
  }

  // NWB's own road kind keys (bstCode), read NWB-specifically. Other datasets map onto the same
  // RoadCategory through their own rules; the shared vocabulary is what the display and the
  // routing profile are written against.
  static readonly HashSet<string> Roadways = new HashSet<string>(StringComparer.Ordinal) { "RB", "HR", "NRB", "PAR", "TRB" };
  static readonly HashSet<string> Connectors = new HashSet<string>(StringComparer.Ordinal) { "AFR", "OPR", "VBD", "VBI", "VBK", "VBR", "VBS", "VBW" };
  static readonly HashSet<string> CarParks = new HashSet<string>(StringComparer.Ordinal) { "PP", "PKB", "PKP", "PR", "PC" };
  static readonly HashSet<string> Ferries = new HashSet<string>(StringComparer.Ordinal) { "VDF", "VDA", "VDV" };

  public static RoadCategory Categorise(string kind, string authority)
  {
    // Ordinary roadways are split by their authority code: national ones become Motorway,
    // provincial and water-board ones MainRoad, and every other authority Street.
    if (Roadways.Contains(kind)) return authority == "R" ? RoadCategory.Motorway
      : authority == "P" || authority == "W" ? RoadCategory.MainRoad : RoadCategory.Street;
    // Connectors count as Motorway whatever their authority code.
    if (Connectors.Contains(kind)) return RoadCategory.Motorway;      // opritten, afritten, verbindingsbogen
    if (kind == "ERF") return RoadCategory.Residential;
    if (kind == "FP") return RoadCategory.CyclePath;
    if (kind == "VP" || kind == "VZ") return RoadCategory.Footpath;
    if (kind == "BUS" || kind == "OVB") return RoadCategory.PublicTransport;
    if (CarParks.Contains(kind)) return RoadCategory.CarPark;
    if (Ferries.Contains(kind)) return RoadCategory.Ferry;
    return RoadCategory.Other;
  }

  static readonly Regex NumberMatched = new Regex(@"numberMatched=""(\d+)""");

  public static int CountSegments(double minX, double minY, double maxX, double maxY, CancellationToken token)
  {
    // resultType=hits asks for a count only, with no features. The number is read from the
    // numberMatched attribute in the reply.
    var q = "https://service.pdok.nl/rws/nationaal-wegenbestand-wegen/wfs/v1_0?service=WFS&version=2.0.0&request=GetFeature"
          + "&typeNames=wegvakken&resultType=hits&bbox=" + BoundingBox(minX, minY, maxX, maxY) + ",EPSG:28992";
    var m = NumberMatched.Match(GeoHttp.GetString(q, token));
    if (!m.Success) throw new InvalidOperationException("The road network service did not report a segment count.");
    return int.Parse(m.Groups[1].Value);
  }

  // A whole bounding box, in as many requests as it takes, reporting how far along it is. `count`
  // is the segment count from numberMatched: when known, the bar is worked out from it rather
  // than guessed, and a shorter final page still reads 100%.
  public static string[] DownloadPages(double minX, double minY, double maxX, double maxY, int count, CancellationToken token, Action<double> progress = null)
  {
    var bbox = BoundingBox(minX, minY, maxX, maxY);
    var pages = new List<string>();
    int start = 0;
    while (true)
    {
      // Expected is the size of this page, between 1 and PageSize. With count 2500 the pages
      // expect 1000, 1000 and 500, and the third reports from 0.8 to 1.0.
      int expected = Math.Max(1, Math.Min(PageSize, count - start));
      int done = start;
      // If count is 0 or less no progress is reported for each page; only the final 1 is sent.
      Action<double> page = progress == null || count <= 0 ? null :
        (Action<double>)(f => progress(Math.Min(1, (done + f * expected) / count)));
      var q = "https://service.pdok.nl/rws/nationaal-wegenbestand-wegen/wfs/v1_0?service=WFS&version=2.0.0&request=GetFeature"
            + string.Format("&typeNames=wegvakken&outputFormat=application/json&count={0}&startIndex={1}&bbox={2},EPSG:28992", PageSize, start, bbox);
      var body = GeoHttp.GetString(q, token, page);
      pages.Add(body);

      // A page shorter than PageSize is the last one. When the total is an exact multiple of the
      // page size, one more empty page is fetched to find the end.
      if (GeoJson.CountFeatures(body) < PageSize) { progress?.Invoke(1); return pages.ToArray(); }
      start += PageSize;
    }
  }

  static string BoundingBox(double minX, double minY, double maxX, double maxY)
  { return string.Join(",", new[] { GeoHttp.Format(minX), GeoHttp.Format(minY), GeoHttp.Format(maxX), GeoHttp.Format(maxY) }); }

  public static RoadSegment[] Parse(string page)
  {
    var segments = new List<RoadSegment>();
    foreach (var f in GeoJson.ReadFeatures(page))
    {
      var pts = new List<(double, double)>(f.Coordinates.Count);
      foreach (var c in f.Coordinates)
        if (c.Length >= 2 && !double.IsNaN(c[0]) && !double.IsNaN(c[1]))
        {
          var p = (c[0], c[1]);
          // Points repeated one after another are dropped, and a segment left with fewer than two
          // points is skipped.
          if (pts.Count == 0 || pts[pts.Count - 1] != p) pts.Add(p);
        }

      if (pts.Count < 2) continue;
      var kind = f.Text("bstCode"); var authority = f.Text("wegbehsrt");
      segments.Add(new RoadSegment
      {
        Id = (long) GeoHttp.Number(f.Text("wvkId")),
        JunctionStart = (long) GeoHttp.Number(f.Text("jteIdBeg")),
        JunctionEnd = (long) GeoHttp.Number(f.Text("jteIdEnd")),
        Category = Categorise(kind, authority),
        Direction = f.Text("rijrichtng"),
        Street = f.Text("sttNaam"),
        RoadNumber = f.Text("wegnummer"),
        Authority = AuthorityName(authority),
        FunctionalClass = f.Text("frc"),
        Points = pts.ToArray()
      });
    }

    return segments.ToArray();
  }
}
