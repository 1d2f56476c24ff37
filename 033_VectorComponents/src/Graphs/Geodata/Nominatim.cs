using System;
using System.Linq;
using System.Threading;

namespace VectorComponents.Graphs.Geodata;

// A place name to a latitude and longitude where no address service is available - Finnish
// municipalities and their places, which PDOK does not cover. Nominatim is unmetered and ODbL
// licensed, but it is held to one request per second, which a lock times.
static class Nominatim
{
  public const string Source = "Location search by OpenStreetMap Nominatim, © OpenStreetMap contributors";
  public const string Licence = "ODbL 1.0";
  const string Service = "https://nominatim.openstreetmap.org/search";

  static readonly object Gate = new object();
  static DateTime LastRequest = DateTime.MinValue;

  public static bool Find(string query, string countryCode, CancellationToken token, out double latitude, out double longitude, out string name)
  {
    latitude = longitude = double.NaN;
    name = string.Empty;

    // Nominatim is held to one request per second.
    lock (Gate)
    {
      // The lock spaces the start of each request at least one second apart, across every thread.
      // The request itself runs outside the lock.
      var wait = LastRequest.AddSeconds(1) - DateTime.UtcNow;
      if (wait > TimeSpan.Zero) token.WaitHandle.WaitOne(wait);
      // A cancel during the wait ends the call here, before LastRequest is stamped, so no slot is
      // used up.
      token.ThrowIfCancellationRequested();
      LastRequest = DateTime.UtcNow;
    }

    var url = Service + "?q=" + Uri.EscapeDataString(query.Trim())
            + "&countrycodes=" + countryCode + "&format=json&limit=1";
    string page = GeoHttp.GetString(url, token);
    var match = GeoHttp.ParseJson(page).Elements().FirstOrDefault();
    if (match == null) return false;

    latitude = GeoHttp.Number(GeoHttp.Text(match, "lat"));
    longitude = GeoHttp.Number(GeoHttp.Text(match, "lon"));
    name = GeoHttp.Text(match, "display_name");
    return !double.IsNaN(latitude) && !double.IsNaN(longitude);
  }
}
