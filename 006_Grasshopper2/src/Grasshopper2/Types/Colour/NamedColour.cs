using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using GrasshopperIO;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Colour
{
  /// <summary>
  /// Container for a single named colour.
  /// Colours are intended to be immutable after construction
  /// but this is currently not enforced.
  /// </summary>
  public sealed class NamedColour : IStorable
  {
    private readonly string[] _alternates;
    private readonly string[] _adjectives;

    #region Constructors
    /// <summary>
    /// Create a new named colour with optional alternate names.
    /// </summary>
    /// <param name="name">Common name of the colour.</param>
    /// <param name="colour">Eto colour instance.</param>
    /// <param name="alternates">
    /// Optional sequence of alternate names for this colour.
    /// For example: light blue and swedish blue.
    /// </param>
    /// <param name="adjectives">
    /// Optional sequence of adjectives for this colour.
    /// For example: navajowhite, sandy, tan, buff, greige, wheat, cream, champagne, bisque.
    /// </param>
    /// <param name="importance">
    /// Chromatic importance.
    /// </param>
    /// <param name="source">
    /// Optional source identifier for this colour.
    /// For example: the name of a colour chart.
    /// </param>
    /// <param name="footnote">
    /// Optional footnote. For example: a note on availability.
    /// </param>
    public NamedColour(string name,  global::Eto.Drawing.Color colour,
      IEnumerable<string> alternates = null, IEnumerable<string> adjectives = null,
      ColourImportance importance = ColourImportance.Primary, string source = null, string footnote = null)
    {
      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentNullException(nameof(name));

      if (string.IsNullOrWhiteSpace(source))
        source = string.Empty;
      if (string.IsNullOrWhiteSpace(footnote))
        footnote = string.Empty;

      // The named colour must BE stored as an array.
      // The alternates parameter is optional and may therefore
      // be empty.

      if (!(alternates is null))
      {
        // The sequence is copied so later changes to the caller's collection do not reach this
        // colour.
        _alternates = alternates.ToArray();
        // A sequence that is empty or holds only nulls is stored as null, which Alternates and
        // ToNamesString treat as "no alternates".
        if (_alternates.IsNullOrOnlyHasNulls())
          _alternates = null;
      }
      if (!(adjectives is null))
      {
        _adjectives = adjectives.ToArray();
        if (_adjectives.IsNullOrOnlyHasNulls())
          _adjectives = null;
      }

      // Assignments:
      Name = name;
      Source = source;
      Footnote = footnote;

      Importance = importance;
      // Alpha is forced to 1.0, so colours that differ only in alpha compare equal in TryMerge.
      Colour = new global::Eto.Drawing.Color(colour, 1.0f); // > We do not store alpha in this application.
      // Creation time; FromString and the IReader constructor replace it with the stored value
      // when one is present.
      Timestamp = DateTime.UtcNow;
    }
    
    /// <summary>
    /// Splits "name, alt1; alt2 | alt3" into Name "name" and alternates {"alt1","alt2","alt3"};
    /// blank alternates are dropped and none leaves null.
    /// </summary>
    private static void ParseNames(string names, out string name, out string[] alternates)
    {
      // Split the names:
      if (string.IsNullOrWhiteSpace(names))
        throw new ArgumentNullException(nameof(names));

      // Remove chromatic importance characters.
      names = names.Strip(new[] { SecondaryMarker, DarkMarker });
      // Stripping markers from a string such as "*~" leaves nothing to name the colour.
      if (names.Length == 0)
        throw new ArgumentException("Name must contain alphabetic characters.");

      var n = names.Split(new[] { ',', ';', '|' });
      // The first entry becomes the name even if it trims to empty, e.g. ", blue" yields an empty
      // Name.
      name = n[0].Trim();
      
      alternates = null;
      if (n.Length > 1)
      {
        alternates = new string[n.Length - 1];
        for (int i = 1; i < n.Length; i++)
          alternates[i - 1] = n[i].Trim();

        // Safeguard against empty entries.
        alternates = alternates.RemoveAll(string.IsNullOrWhiteSpace);

        // Cleanup
        if (alternates.Length == 0)
          alternates = null;
      }
    }

    /// <summary>
    /// Same separators as the names; blank entries are dropped and an all-blank input yields null.
    /// </summary>
    private static void ParseAdjectives(string adjectives, out string[] result)
    {
      if (string.IsNullOrWhiteSpace(adjectives))
      {
        result = null;
        return;
      }

      result = adjectives.Split(new[] { ',', ';', '|' });
      // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
      for (int i = result.Length - 1; i >= 0; i--)
      {
        result[i] = result[i].Trim();
        if (string.IsNullOrWhiteSpace(result[i]))
          result = result.RemoveAt(i);
      }
      if (result.Length == 0)
        result = null;
    }

    /// <summary>
    /// Create a new instance of a named colour.
    /// </summary>
    /// <param name="names">
    /// Primary name and optional alternate names of the colour, separated by commas.
    /// </param>
    /// <param name="adjectives">
    /// Adjectives separated by commas.
    /// </param>
    /// <param name="colour">Eto colour instance.</param>
    /// <param name="importance">
    /// Importance level of this colour.
    /// Importance level applies to the entire colour (both primary and
    /// alternate names).
    /// </param>
    public NamedColour(string names, string adjectives, global::Eto.Drawing.Color colour,
      ColourImportance importance = ColourImportance.Primary, string source = null, string footnote = null)
      : this("unnamed", colour, null, null, importance, source, footnote)
    {
      // Replaces the placeholder name and the null lists set by the chained constructor; "unnamed"
      // only exists to pass its blank-name check.
      ParseNames(names, out var name, out _alternates);
      ParseAdjectives(adjectives, out _adjectives);
      Name = name;
    }
    #endregion

    #region Collision
    /// <summary>
    /// Determines whether or not two colours are equal to the extent that
    /// they can be merged. If they can be merged, they are, and the result
    /// is returned. If the two colours cannot be merged (as specified in
    /// the merging formulation), null is returned.
    /// </summary>
    /// <param name="colours">Colours to try and merge.</param>
    /// <returns>
    /// Instance of a merged colour on success, or
    /// null if the input colours cannot be combined.
    /// </returns>
    public static NamedColour TryMerge(params NamedColour[] colours)
    {
      // Add all unique alternate names to the final color.
      // Add all unique adjectives to the final color.
      // Use highest importance value for final colour.
      // Concatenate all unique sources for final colour.
      // Concatenate all unique footnotes for final colour.

      // Make sure that all colours have the same name and colour:
      for (int i = 1; i < colours.Length; i++)
      {
        // Ordinal comparison: "Red" and "red" are not merged.
        if (!colours[0].Name.Equals(colours[i].Name, StringComparison.Ordinal))
          return null;
      }
      for (int i = 1; i < colours.Length; i++)
      {
        var reference = colours[0].Colour;
        if (!reference.Equals(colours[i].Colour))
          return null;
      }
      
      // Find highest importance:
      var mergedImportance = ColourImportance.Obscure;
      // Lower enum values mean higher importance here, so the smallest value wins; this relies on
      // Primary < Secondary < Obscure.
      foreach (var colour in colours)
      {
        if (colour.Importance < mergedImportance)
          mergedImportance = colour.Importance;
      }

      // Merge alternate names, adjectives, source indicators into Hash Sets:
      HashSet<string> mergedAlts = new HashSet<string>();
      HashSet<string> mergedAdjs = new HashSet<string>();
      HashSet<string> mergedSource = new HashSet<string>();
      HashSet<string> mergedFoot = new HashSet<string>();
      foreach (var colour in colours)
      {
        // Case-sensitive sets: "Blue" and "blue" are both kept as separate alternates.
        mergedAlts.UnionWith(colour.Alternates);
        mergedAdjs.UnionWith(colour.Adjectives);
        // Blank footnotes or sources are stored as empty strings and also join the set, so merging
        // "" and "A" gives "; A".
        mergedFoot.Add(colour.Footnote);
        mergedSource.Add(colour.Source);
      }

      // Passing empty sets gives null lists in the new colour; the merged colour gets a fresh
      // timestamp.
      return new NamedColour(colours[0].Name, colours[0].Colour,
        mergedAlts, mergedAdjs, mergedImportance, string.Join("; ", mergedSource), string.Join("; ", mergedFoot));
    }
    #endregion

    #region Accessors
    /// <summary>
    /// Primary display name of the colour.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Marker written in front of the name by ToString and Store; the readers use it to rebuild
    /// Importance.
    /// </summary>
    private string NamePrefix
    {
      get
      {
        switch (Importance)
        {
          case ColourImportance.Primary:
            return string.Empty;

          case ColourImportance.Secondary:
            return SecondaryMarker;

          case ColourImportance.Obscure:
            return DarkMarker;

          default:
            return string.Empty;
        }
      }
    }

    internal string Hue
    {
      get
      {
        // Greys have no defined hue, so "none" is shown instead of a meaningless angle.
        if (Colour.GetSaturation().Equals(0.0f))
          return "    none";
        return $"    {Colour.GetHue():0}°";
      }
    }

    internal string Lum
    {
      get => $"    {100 * Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted):0}%";
    }

    /// <summary>
    /// <para>Primary or secondary colour indicator.</para>
    /// <para>
    /// Returns true if this colour has <see cref="ColourImportance.Primary"/> importance.
    /// Setting true marks the colour as <see cref="ColourImportance.Primary"/>,
    /// setting false marks it as <see cref="ColourImportance.Secondary"/>,
    /// setting null is ignored.
    /// </para>
    /// </summary>
    internal bool? Primary
    {
      // Reads never return null; only a null set leaves Importance unchanged, and false always
      // means Secondary, never Obscure.
      get => Importance == ColourImportance.Primary;
      set
      {
        if (!value.HasValue)
          return;

        var imp = value.Value ? ColourImportance.Primary : ColourImportance.Secondary;
        Importance = imp;
      }
    }

    /// <summary>
    /// Alternate names for this colour.
    /// </summary>
    public IEnumerable<string> Alternates
    {
      get
      {
        if (_alternates is null)
          yield break;

        for (int i = 0; i < _alternates.Length; i++)
          yield return _alternates[i];
      }
    }

    /// <summary>
    /// Adjectives that describe unique properties of this colour.
    /// </summary>
    public IEnumerable<string> Adjectives
    {
      get
      {
        if (_adjectives is null)
          yield break;

        for (int i = 0; i < _adjectives.Length; i++)
          yield return _adjectives[i];
      }
    }

    /// <summary>
    /// Chromatic importance.
    /// </summary>
    public ColourImportance Importance { get; set; }

    /// <summary>
    /// Actual RGB colour.
    /// </summary>
    public global::Eto.Drawing.Color Colour { get; }

    /// <summary>
    /// Source of this colour. May contain any kind of string, even blank.
    /// </summary>
    public string Source { get; }

    /// <summary>
    /// Optional footnote for this colour.
    /// </summary>
    public string Footnote { get; }

    /// <summary>
    /// Time stamp indicating when this named colour was created.
    /// </summary>
    public DateTime Timestamp { get; private set; }
    #endregion

    #region String representations
    public string ToNamesString()
    {
      // With no alternates the string is just the name, without a trailing comma.
      if (_alternates.IsNullOrEmpty())
        return Name;

      return Name + ", " + string.Join(", ", _alternates);
    }

    public string ToAdjectivesString()
    {
      if (_adjectives.IsNullOrEmpty())
        return string.Empty;

      return string.Join(", ", _adjectives);
    }

    /// <summary>
    /// Raw string representation of the major properties of this
    /// named colour. See <see cref="FromString"/> for constructing
    /// a properly formulated string representing a named colour.
    /// </summary>
    /// <returns>Raw pipe-delimited (|) string.</returns>
    public override string ToString()
    {
      // Names.
      // Adjectives (can be empty).
      // Source (can be empty).
      // Colour.
      // Footnote (can be empty).
      // Time stamp.

      var names = NamePrefix + ToNamesString();
      var adjs = ToAdjectivesString();

      var footnote = Footnote;
      // Tabs and line feeds are encoded so a multi-line footnote stays on one line and cannot add
      // separator-split fields.
      if (!string.IsNullOrEmpty(footnote))
        footnote = footnote.Trim().EncodeWhitespace(WhitespaceType.Tab | WhitespaceType.LineFeed);

      // Field order must match the indices FromString reads: names, adjectives, source, RGB,
      // footnote, ticks.
      var fields = new[]
      {
        names,
        adjs,
        Source,
        $"{Colour.Rb},{Colour.Gb},{Colour.Bb}",
        footnote,
        Timestamp.Ticks.ToString()
      };
      return string.Join(PatternSeparator.ToString(), fields);
    }

    /// <summary>
    /// Create a new instance of a <see cref="NamedColour"/>
    /// from a string representation.
    /// String must adhere to regex pattern:
    /// "^..*\|.*\|.*\|\d\d*,\d\d*,\d\d*.*$"
    ///   Means: a names field of at least one character, two more pipe-delimited fields, followed by an RGB triplet.
    /// </summary>
    /// <param name="line">Line of text to parse. Must match <see cref="Pattern"/> field.</param>
    /// <returns>New instance of a <see cref="NamedColour"/>.</returns>
    public static NamedColour FromString(string line)
    {
      if (string.IsNullOrWhiteSpace(line))
        throw new ArgumentNullException(nameof(line));

      if (!Regex.IsMatch(line, Pattern))
        throw new FormatException($"Line does not adhere to regex pattern: {Pattern}");

      // A literal "|" inside the names, adjectives or source would shift every later field.
      string[] specs = line.Split('|');
      var names = specs[0];
      var adj = specs[1];
      var source = specs[2];
      var rgbString = specs[3];
      
      // Get importance level.
      if (string.IsNullOrWhiteSpace(names))
        throw new FormatException("Names field does not contain textual characters.");

      var importance = ColourImportance.Primary;
      // Secondary is checked first, so a name carrying both markers is read as Secondary.
      if (names.Contains(SecondaryMarker))
        importance = ColourImportance.Secondary;
      else if (names.Contains(DarkMarker))
        importance = ColourImportance.Obscure;

      // Only the first character of each marker is stripped, which matches the single-character
      // markers declared below.
      names = names.Strip(new []{ SecondaryMarker[0], DarkMarker[0] });

      string[] rgb = rgbString.Split(new[] {','});
      if (rgb.Length != 3)
        throw new FormatException("RGB section does not consist of three values separated by commas.");

      if (!Maths.Parse(rgb[0], out int r))
        throw new FormatException("First part of the colour notation is not a valid integer.");
      if (!Maths.Parse(rgb[1], out int g))
        throw new FormatException("Second part of the colour notation is not a valid integer.");
      if (!Maths.Parse(rgb[2], out int b))
        throw new FormatException("Third part of the colour notation is not a valid integer.");

      // The regex only admits digits, so only the upper bound can fail here, e.g. "300,0,0".
      if (r < 0 || r > 255)
        throw new FormatException("Red channel exceeds the 0~255 range.");
      if (g < 0 || g > 255)
        throw new FormatException("Green channel exceeds the 0~255 range.");
      if (b < 0 || b > 255)
        throw new FormatException("Blue channel exceeds the 0~255 range.");

      var colour = global::Eto.Drawing.Color.FromArgb(r, g, b);

      // Deal with optional footnote:
      string footnote = string.Empty;
      // Footnote and ticks are optional so shorter lines still parse; missing ticks fall back to
      // the current time.
      if (specs.Length >= 5)
        footnote = specs[4];
      footnote = footnote.DecodeWhitespace(WhitespaceType.All);

      // Time stamp.
      var timestamp = DateTime.UtcNow;
      if (specs.Length >= 6 && long.TryParse(specs[5], out var ticks))
        timestamp = new DateTime(ticks);

      var named = new NamedColour(names, adj, colour,
        importance, source, footnote)
      {
        Timestamp = timestamp
      };

      return named;
    }
    #endregion

    #region Interface implementations
    public void Store(IWriter writer)
    {
      // The importance marker is folded into the stored name rather than written as its own key.
      writer.String(IoNameKey,  NamePrefix + Name);
      writer.EtoColor(IoColourKey, Colour);
      writer.DateTime(IoTimestampKey, Timestamp);

      // Empty lists, blank source and blank footnote are not written; the reader restores them as
      // null or empty.
      if (!_alternates.IsNullOrEmpty())
        writer.StringArray(IoAlternateKey, _alternates);
      if (!_adjectives.IsNullOrEmpty())
        writer.StringArray(IoAdjectiveKey, _adjectives);
      if (!string.IsNullOrWhiteSpace(Source))
        writer.String(IoSourceKey, Source);
      if (!string.IsNullOrWhiteSpace(Footnote))
        writer.String(IoFootnoteKey, Footnote);
    }

    public NamedColour(IReader reader)
    {
      // The name is read back exactly as stored, so a stored "Teal" still merges ordinally with
      // "Teal".
      var name = reader.String(IoNameKey);

      // Get importance level.
      Importance = ColourImportance.Primary;
      if (name.Contains(SecondaryMarker))
        Importance = ColourImportance.Secondary;
      else if (name.Contains(DarkMarker))
        Importance = ColourImportance.Obscure;

      Name = name.Strip(new[] { SecondaryMarker[0], DarkMarker[0] });
      Colour = reader.EtoColor(IoColourKey);
      if (reader.HasItem(IoAdjectiveKey))
        _adjectives = reader.StringArray(IoAdjectiveKey);
      else
        _adjectives = null;
      if (reader.HasItem(IoAlternateKey))
        _alternates = reader.StringArray(IoAlternateKey);
      else
        _alternates = null;

      if (reader.HasItem(IoSourceKey))
        Source = reader.String(IoSourceKey);
      else
        Source = string.Empty;

      if (reader.HasItem(IoFootnoteKey))
        Footnote = reader.String(IoFootnoteKey);
      else
        Footnote = string.Empty;

      if (reader.HasItem(IoTimestampKey))
        Timestamp = reader.DateTime(IoTimestampKey);
      else
        Timestamp = DateTime.UtcNow;
    }
    #endregion

    #region Field constants
    private const char PatternSeparator = '|';
    private const string Pattern = @"^..*\|.*\|.*\|\d\d*,\d\d*,\d\d*.*$";

    private const string IoNameKey = "Name";
    private const string IoColourKey = "Colour";
    private const string IoSourceKey = "Source";
    private const string IoFootnoteKey = "Footnote";
    private const string IoAdjectiveKey = "Adjective";
    private const string IoAlternateKey = "Alternate";
    private const string IoTimestampKey = "Timestamp";

    private const string SecondaryMarker = "*";
    private const string DarkMarker = "~";
    #endregion
  }
}
