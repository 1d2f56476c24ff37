using System.Linq;
using System.Threading;

namespace VectorComponents.Graphs.Geodata;

// What differs between the road datasets the finders work with: the grid their coordinates are
// in, the bounds each grid is true within, and where its service and its cache live.
//
// The bounds are generous and may overlap; a location that falls inside more than one is no
// guide to the country and is reported as belonging to none.
abstract class RoadCountry
{
  public static RoadCountry Netherlands { get; } = new NetherlandsCountry();
  public static RoadCountry Finland { get; } = new FinlandCountry();

  /// <summary>
  /// This order decides the order in which country names are matched, and which country wins a
  /// postcode or place name.
  /// </summary>
  public static RoadCountry[] All { get; } = { Netherlands, Finland };

  // The country whose bounds a WGS84 location lies within, or none. A location inside two is no
  // guide and is reported as none.
  public static RoadCountry FromWgs84Location(double latitude, double longitude)
  {
    var matches = All.Where(c => c.ContainsWgs84(latitude, longitude)).ToArray();
    // Two matches happen where the bounds overlap. Coordinates in the overlap leave the dropdown
    // or a country name to decide.
    return matches.Length == 1 ? matches[0] : null;
  }

  // The same question asked of grid coordinates, for locations handed over as a pair of metres
  // rather than latitude and longitude.
  public static RoadCountry FromGridLocation(double x, double y)
  {
    var matches = All.Where(c => c.ContainsGrid(x, y)).ToArray();
    return matches.Length == 1 ? matches[0] : null;
  }

  public abstract string Name { get; }
  /// <summary>
  /// The code is also the section key in the place-name lists, and TryFind's result is compared
  /// with it.
  /// </summary>
  public abstract string Code { get; }            // ISO 3166-1 alpha-2, for countrycodes=
  public abstract string Crs { get; }             // "EPSG:28992" or "EPSG:3067"
  public abstract string CacheFolder { get; }
  public abstract string Source { get; }
  public abstract string Licence { get; }
  public abstract bool HasSegmentSpeeds { get; }
  // Finnish roads carry a height for each end of a segment; the Dutch data has no height at all.
  public abstract bool HasSegmentHeights { get; }

  // Names by which this country is called, matched case-insensitively against the end of the
  // text being located. They exist so that "Kirkkonummi, Finland" is not searched for a place
  // called Finland.
  public abstract string[] Names { get; }

  // In this country's own grid, from a WGS84 latitude and longitude.
  public abstract (double x, double y) FromWgs84(double latitude, double longitude);

  // True if a WGS84 location lies within this country's bounds.
  public abstract bool ContainsWgs84(double latitude, double longitude);

  // True if a grid pair lies within this country's grid.
  public abstract bool ContainsGrid(double x, double y);

  // Every road segment overlapping the rectangle, from this country's service.
  public abstract RoadSegment[] Download(double minX, double minY, double maxX, double maxY, CancellationToken token);

  // A name to a location in this country's grid, through this country's own service. Returns false
  // when nothing is found; `source` is (provider, licence) where the service is not one
  // of the national geocoders, which carry none.
  public abstract bool Find(string query, CancellationToken token, out (double x, double y) location, out string name,
                            out (string provider, string licence)? source);

  sealed class NetherlandsCountry : RoadCountry
  {
    public override string Name { get { return "Netherlands"; } }
    public override string Code { get { return "nl"; } }
    public override string Crs { get { return "EPSG:28992"; } }
    public override string CacheFolder { get { return "NWB2"; } }
    public override string Source { get { return NwbClient.Source; } }
    public override string Licence { get { return NwbClient.Licence; } }
    public override bool HasSegmentSpeeds { get { return false; } }
    public override bool HasSegmentHeights { get { return false; } }
    /// <summary>
    /// The short code "NL" also matches, but only after a separator, as in "Utrecht, NL".
    /// </summary>
    public override string[] Names { get { return new[] { "Netherlands", "The Netherlands", "Nederland", "Holland", "NL" }; } }
    public override (double x, double y) FromWgs84(double latitude, double longitude) { return RdCoordinates.FromWgs84(latitude, longitude); }
    public override bool ContainsWgs84(double latitude, double longitude) { return latitude >= 50.7 && latitude <= 53.7 && longitude >= 3.2 && longitude <= 7.3; }

    // The RD New grid covers the mainland and the islands, with margin to spare.
    public override bool ContainsGrid(double x, double y) { return x >= -10000 && x <= 300000 && y >= 290000 && y <= 630000; }
    /// <summary>
    /// A count of 0 turns off the per-page progress, and pages continue until a short one comes
    /// back.
    /// </summary>
    public override RoadSegment[] Download(double minX, double minY, double maxX, double maxY, CancellationToken token) { return NwbClient.DownloadPages(minX, minY, maxX, maxY, 0, token).SelectMany(NwbClient.Parse).ToArray(); }
    public override bool Find(string query, CancellationToken token, out (double x, double y) location, out string name, out (string provider, string licence)? source)
    { source = null; return LocatieServer.Find(query, token, out location, out name); }
  }

  sealed class FinlandCountry : RoadCountry
  {
    public override string Name { get { return "Finland"; } }
    public override string Code { get { return "fi"; } }
    public override string Crs { get { return "EPSG:3067"; } }
    public override string CacheFolder { get { return "Digiroad1"; } }
    public override string Source { get { return "Digiroad, Finnish Transport Infrastructure Agency (Väylävirasto)"; } }
    public override string Licence { get { return "CC BY 4.0"; } }
    public override bool HasSegmentSpeeds { get { return true; } }
    public override bool HasSegmentHeights { get { return true; } }
    public override string[] Names { get { return new[] { "Finland", "Suomi", "FI" }; } }
    public override (double x, double y) FromWgs84(double latitude, double longitude) { return Tm35Coordinates.FromWgs84(latitude, longitude); }
    public override bool ContainsWgs84(double latitude, double longitude) { return latitude >= 59.5 && latitude <= 70.2 && longitude >= 19 && longitude <= 31.7; }

    // The mainland falls well inside these bounds.
    public override bool ContainsGrid(double x, double y) { return x >= 40000 && x <= 770000 && y >= 6590000 && y <= 7800000; }
    public override RoadSegment[] Download(double minX, double minY, double maxX, double maxY, CancellationToken token) { return DigiroadClient.Download(minX, minY, maxX, maxY, token); }

    // Nominatim, named rather than anonymous: a Finnish location resolved must say what placed
    // it, which a card that names only the country cannot.
    public override bool Find(string query, CancellationToken token, out (double x, double y) location, out string name, out (string provider, string licence)? source)
    {
      // The source is set before the search, so it is reported even when nothing is found.
      source = (Nominatim.Source, Nominatim.Licence);
      // On failure the location stays at (0, 0).
      location = default;
      double lat, lon;
      if (!Nominatim.Find(query, Code, token, out lat, out lon, out name)) return false;
      location = FromWgs84(lat, lon);
      return true;
    }
  }
}
