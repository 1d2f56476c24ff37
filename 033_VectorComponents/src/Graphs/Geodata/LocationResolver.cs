using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace VectorComponents.Graphs.Geodata;

// Turns the user's text into a country and a point in that country's grid.
//
// Three kinds of text, tried in this order. Two numbers ("52.37, 4.9" or a grid pair) are
// a location. A known country name, or a postal code only that country uses, names the dataset.
// Anything else is a place and is searched for where the location dataset can reach - the PDOK
// address service in the Netherlands, OpenStreetMap Nominatim in Finland, which has no search of
// its own. Numbers beat names so they are not misread as a postcode.
static class LocationResolver
{
  // "52.37322, 4.89205", or two numbers where the members differ by more than 180 - a latitude
  // and a longitude are 180 apart at most, a pair of grid metres is far more.
  static readonly Regex NumberPair = new Regex(@"^\s*(-?\d+(?:\.\d+)?)\s*[,;\s]\s*(-?\d+(?:\.\d+)?)\s*$");

  // Postcodes that name a country without saying so: four digits and two letters is the
  // Netherlands, five digits is Finland.
  static readonly Regex DutchPostalCode = new Regex(@"\b\d{4}\s?[A-Za-z]{2}\b");
  static readonly Regex FinnishPostalCode = new Regex(@"\b\d{5}\b");

  /// <summary>
  /// UnknownCountry means nothing in the text or the dropdown picked a dataset; OutsideCountry
  /// means a point lies outside the chosen country's bounds; NotFound means the search ran and came
  /// back empty.
  /// </summary>
  public enum Failure { None, UnknownCountry, OutsideCountry, NotFound }

  public static Failure Resolve(string text, RoadCountry country, PlaceNames names,
                                CancellationToken token, out ResolvedLocation result,
                                out RoadCountry suggestion)
  {
    result = null; suggestion = null;
    // A null text is read as empty, which matches no pattern and no name and so ends as
    // UnknownCountry unless the dropdown chose a country.
    text = (text ?? string.Empty).Trim();

    // A trailing country name, as in "Tampere, Finland", names a dataset rather than a place, so it
    // comes off before anything else is tried.
    RoadCountry mentioned = null;
    // Every name of every country is tried and a later match overwrites an earlier one. The
    // character before the name must not be a letter or digit, so "Tampere Finland" loses its
    // suffix but "Helsinkifi" keeps it.
    foreach (var c in RoadCountry.All)
      foreach (var countryName in c.Names)
        if (text.Length > countryName.Length && text.EndsWith(countryName, System.StringComparison.OrdinalIgnoreCase)
            && !char.IsLetterOrDigit(text[text.Length - countryName.Length - 1]))
        {
          mentioned = c;
          text = text.Substring(0, text.Length - countryName.Length).TrimEnd(' ', ',', ';');
        }

    // Brackets, the Unicode minus and thin, narrow and non-breaking spaces are dealt with here so
    // that pasted coordinates still match the pattern below.
    var pair = text.Trim().Trim('(', ')', '{', '}', '[', ']')
      .Replace('−', '-').Replace("\u2009", "").Replace("\u202F", "").Replace("\u00A0", "");
    // Some systems write digit groups with spaces or narrow spaces, which makes the parser fail.
    var m = NumberPair.Match(pair);
    if (m.Success)
    {
      var a = double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
      var b = double.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
      // If either number exceeds 180 in size the pair is taken as grid metres. For example
      // "155000, 463000" goes to the grid branch, and "52.37, 4.9" stays here.
      if (System.Math.Abs(a) <= 180 && System.Math.Abs(b) <= 180)
      {
        // Within both countries the latitude is the larger of the two numbers.
        var lat = System.Math.Max(a, b); var lon = System.Math.Min(a, b);
        // The suggestion is the one country whose bounds hold the point. It is null when none or
        // both hold it.
        return FromPoint(country, mentioned, RoadCountry.FromWgs84Location(lat, lon), text, "latitude and longitude",
          c => c.ContainsWgs84(lat, lon), c => c.FromWgs84(lat, lon), out result, out suggestion);
      }

      var containing = RoadCountry.FromGridLocation(a, b);
      return FromPoint(country, mentioned, containing, text, "grid coordinates",
        c => c.ContainsGrid(a, b), c => (a, b), out result, out suggestion);
    }

    // The country is the dropdown's choice when one is made; otherwise the text decides. A
    // country name says which dataset is wanted before anything else is tried.
    string reason = null;
    // A country chosen in the dropdown overrides any name, postcode or place in the text. The text
    // is then searched only within that country.
    var chosen = country;
    if (chosen == null && mentioned != null)
    {
      chosen = mentioned;
      reason = "country name";
    }
    // The Dutch postcode is tested before the Finnish one, so text that holds both picks the
    // Netherlands.
    if (chosen == null && DutchPostalCode.IsMatch(text))
    {
      chosen = RoadCountry.Netherlands; reason = "postal code";
    }
    if (chosen == null && FinnishPostalCode.IsMatch(text))
    {
      chosen = RoadCountry.Finland; reason = "postal code";
    }

    // A place name the bundled lists know about names its country too: "helsinki" and "espoo" need
    // nothing typed as well. Tried after the country names and postcodes, which are certainties
    // rather than coincidences, and last, because the matching takes its time and the cheap tests
    // above may have answered already.
    if (chosen == null && names != null && names.TryFind(text, out var named, out var place))
    {
      // A list section whose code matches no country leaves chosen null here, and the result is
      // UnknownCountry.
      chosen = RoadCountry.All.FirstOrDefault(c => c.Code == named);
      reason = "place name '" + place + "'";
    }

    if (chosen == null)
      return Failure.UnknownCountry;

    if (!chosen.Find(text, token, out var location, out var name, out var source))
    {
      // A failed search still returns the country and the source, so the caller can say where the
      // search was made.
      result = new ResolvedLocation { Country = chosen, Name = text, Reason = reason, SearchSource = source };
      return Failure.NotFound;
    }

    result = new ResolvedLocation { Country = chosen, Location = location, Name = name, Reason = reason, SearchSource = source };
    return Failure.None;
  }

  // A point outside the country asked of is refused, and the country that does contain it is
  // offered as the suggestion.
  static Failure FromPoint(RoadCountry country, RoadCountry mentioned, RoadCountry containing,
                           string text, string kind,
                           System.Func<RoadCountry, bool> contains,
                           System.Func<RoadCountry, (double, double)> convert,
                           out ResolvedLocation result, out RoadCountry suggestion)
  {
    result = null; suggestion = containing;

    // The country asked of is the dropdown's, then the one named in the text, then the one
    // containing the point.
    var chosen = country ?? mentioned ?? containing;
    if (chosen == null)
      return Failure.UnknownCountry;

    if (!contains(chosen))
      return Failure.OutsideCountry;

    // Reason is set only when the text picked the country. When the dropdown decided, there is
    // nothing to explain.
    result = new ResolvedLocation { Country = chosen, Location = convert(chosen), Name = text, Reason = country == null ? kind : null };
    // The suggestion is cleared on success, because it only matters when the point is refused.
    suggestion = null;
    return Failure.None;
  }
}
