using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace VectorComponents.Graphs.Geodata;

// Bundled lists of place names, each under the code of its country. The list reads as sections:
// a line "[fi]" starts a country, the lines after it hold names separated by '|', and blank lines
// and lines starting with '#' are skipped. A name listed twice keeps its first country.
sealed class PlaceNames
{
  // The longest run of words tried as one name.
  const int MaxWords = 4;

  /// <summary>
  /// Keys are normalised names and values are country codes. The dictionary is only filled in the
  /// constructor.
  /// </summary>
  readonly Dictionary<string, string> byName = new Dictionary<string, string>(StringComparer.Ordinal);

  public PlaceNames(IEnumerable<string> lines)
  {
    string country = null;
    foreach (var raw in lines)
    {
      var line = raw.Trim();
      // Lines before the first [code] header are ignored. A header with nothing inside gives an
      // empty country code.
      if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;

      if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
      {
        country = line.Substring(1, line.Length - 2).Trim();
        continue;
      }
      if (country == null) continue;

      foreach (var entry in line.Split('|'))
      {
        var key = Normalise(entry);
        // The first occurrence wins, so the order of the list decides which country keeps a name
        // that two countries share.
        if (key.Length > 0 && !byName.ContainsKey(key)) byName[key] = country;
      }
    }
  }

  public int Count { get { return byName.Count; } }

  // The country of a known place somewhere in the text. Longer runs of words are tried first, and
  // of the matches the one ending furthest right wins, since a place is usually named last. Runs
  // shorter than three letters count only when the text is a single word.
  public bool TryFind(string text, out string country, out string place)
  {
    country = null; place = null;
    var words = Normalise(text).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

    int bestEnd = -1;
    // Longer runs are tried first, but a match is replaced only by one that ends further right.
    // When two matches end at the same place, the longer one stays.
    for (int length = Math.Min(MaxWords, words.Length); length >= 1; length--)
      for (int start = 0; start + length <= words.Length; start++)
      {
        var candidate = string.Join(" ", words, start, length);
        // Runs of one or two characters are allowed only when the whole text is a single word.
        // This keeps short fragments inside longer text from matching.
        if (candidate.Length < 3 && words.Length > 1) continue;
        if (byName.TryGetValue(candidate, out var found) && start + length > bestEnd)
        {
          bestEnd = start + length;
          country = found;
          place = candidate;
        }
      }

    return bestEnd >= 0;
  }

  // Lower case without accents, with every run of anything but letters and digits made one space.
  public static string Normalise(string text)
  {
    if (string.IsNullOrEmpty(text)) return string.Empty;

    var sb = new StringBuilder(text.Length);
    bool spaced = true;
    // FormD splits accented letters into a base letter and a combining mark, and the mark is then
    // dropped, so "Jyväskylä" becomes "jyvaskyla".
    foreach (var ch in text.Normalize(NormalizationForm.FormD))
    {
      if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark) continue;
      if (char.IsLetterOrDigit(ch))
      {
        sb.Append(char.ToLowerInvariant(ch));
        spaced = false;
      }
      else if (!spaced)
      {
        sb.Append(' ');
        spaced = true;
      }
    }
    return sb.ToString().Trim();
  }
}
