/*
 * Holds one palette entry: a primary name with optional alternate names and adjectives, an opaque
 * Eto colour, an importance level, a source, a footnote and a timestamp. Entries move in two
 * forms: as one pipe-separated text line through ToString and FromString, and as keyed items
 * through Store and the IReader constructor. Both forms carry importance as a marker in front of
 * the name (none, '*' or '~'), and the reading side strips it again. FromString passes the raw
 * names and adjectives fields to the string-parsing constructor, which splits them on commas,
 * semicolons and pipes. TryMerge combines entries that share an exact name and colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Extensions;
using Eto.Drawing;
using Eto.Forms;

using GrasshopperIO;

using Rhino;
using Rhino.UI;
using System.Text.RegularExpressions;


namespace Grasshopper.Types.Colour
{
  public sealed class NamedColour : IStorable
  {
    /// <summary>
    /// Either array is null rather than empty when there is nothing to hold; the Alternates and
    /// Adjectives enumerators turn null into an empty sequence.
    /// </summary>
    private readonly string[] _alternates, _adjectives;
    private const Char PatternSeparator = '|';
    /// <summary>
    /// Requires a non-empty names field, then two fields that may be empty, then three digit groups
    /// joined by commas, with anything allowed after them. A line such as
    /// "*Crimson|deep|Web|220,20,60|note" matches, while one whose fourth field is "red" does not.
    /// </summary>
    private const String Pattern =
      @"^..*" + @"\|" +
      @".*" + @"\|" +
      @".*" + @"\|" +
      @"\d\d*,\d\d*,\d\d*" +
      @".*$";

    #region Constructors

    /// <summary>
    /// A blank source or footnote becomes an empty string, and an alternate or adjective list made
    /// only of nulls is dropped to null.
    /// </summary>
    public NamedColour(String name, Color colour,
      IEnumerable<String> alternates = null, IEnumerable<String> adjectives = null,
      ColourImportance importance = ColourImportance.Primary, string source = null, string footnote = null)
    {
      if (String.IsNullOrWhiteSpace(name))
        throw new ArgumentNullException(nameof(name));
      if (String.IsNullOrWhiteSpace(source))
        source = String.Empty;
      if (string.IsNullOrWhiteSpace(footnote))
        footnote = string.Empty;

      if (alternates != null)
      {
        _alternates = alternates.ToArray();
        if (_alternates.IsNullOrOnlyHasNulls())
          _alternates = null;
      }
      if (adjectives != null)
      {
        _adjectives = adjectives.ToArray();
        if (_adjectives.IsNullOrOnlyHasNulls())
          _adjectives = null;
      }
      Name = name;
      Source = source;
      Footnote = footnote;
      Importance = importance;
      // Rebuilds the colour with alpha 1, so every entry built here is fully opaque whatever
      // transparency the caller passed in.
      Colour = new Color(colour, 1);
      // This is the creation time in UTC; FromString and the reader constructor replace it with a
      // stored value when one exists.
      Timestamp = DateTime.UtcNow;
    }

    /// <summary>
    /// Passes a placeholder name to the main constructor only to get past its blank-name check,
    /// then replaces Name and both arrays with what the parsed text yields.
    /// </summary>
    public NamedColour(String names, String adjectives, Color colour,
      ColourImportance importance = ColourImportance.Primary, string source = null, string footnote = null)
      : this("unnamed", colour, null, null, importance, source, footnote)
    {
      ParseNames(names, out String name, out _alternates);
      ParseAdjectives(adjectives, out _adjectives);
      Name = name;
    }

    /// <summary>
    /// Splits on commas, semicolons and pipes: "Crimson; Scarlet, , Red" gives the name "Crimson"
    /// and the alternates ["Scarlet", "Red"], with the blank item removed. Importance markers are
    /// stripped first, so a field that held only markers is rejected.
    /// </summary>
    private static void ParseNames(String names, out String name, out String[] alternates)
    {
      if (String.IsNullOrWhiteSpace(names))
        throw new ArgumentNullException(nameof(names));
      names = names.Strip(new[] { IoSecondaryToken, IoObscureToken });
      if (names.Length == 0)
        throw new ArgumentException("Name must contain alphabetic characters.");
      var items = names.Split(new[] { ',', ';', '|' });
      name = items[0].Trim();
      alternates = null;
      if (items.Length > 1)
      {
        alternates = new string[items.Length - 1];
        for (int i = 1; i < items.Length; i++)
          alternates[i - 1] = items[i].Trim();
        alternates = alternates.RemoveAll(String.IsNullOrWhiteSpace);
        if (alternates.Length == 0)
          alternates = null;
      }
    }

    private static void ParseAdjectives(string adjectives, out String[] result)
    {
      if (string.IsNullOrWhiteSpace(adjectives))
      {
        result = null;
        return;
      }

      result = adjectives.Split(new[] { ',', ';', '|' });

      // Walks backwards so that removing a blank item never shifts an item that has not yet been
      // trimmed.
      for (int i = result.Length - 1; i >= 0; i--)
      {
        result[i] = result[i].Trim();
        if (string.IsNullOrWhiteSpace(result[i]))
          result = result.RemoveAt(i);
      }

      if (result.Length == 0)
        result = null;
    }

    #endregion
    #region Implicit Relational Methods

    /// <summary>
    /// Returns null unless every entry has exactly the same Name (case-sensitive) and colour as the
    /// first. The result keeps that name and colour, the smallest importance value found, and the
    /// union of alternates and adjectives with duplicates removed. The distinct sources and
    /// footnotes are each joined with "; ".
    /// </summary>
    public static NamedColour TryMerge(params NamedColour[] colours)
    {
      for (int i = 1; i < colours.Length; i++)
        if (!colours[0].Name.Equals(colours[i].Name))
          return null;
      for (int i = 1; i < colours.Length; i++)
      {
        var c0 = colours[0].Colour;
        if (!(c0.Equals(colours[i].Colour)))
          return null;
      }

      // Starts from Obscure and lowers the value to the smallest enum value among the inputs.
      var importance = ColourImportance.Obscure;
      foreach (var colour in colours)
        if (colour.Importance < importance)
          importance = colour.Importance;

      var alternates = new HashSet<string>();
      var adjectives = new HashSet<string>();
      var sources = new HashSet<string>();
      var footnotes = new HashSet<string>();

      foreach (var colour in colours)
      {
        alternates.UnionWith(colour.Alternates);
        adjectives.UnionWith(colour.Adjectives);
        footnotes.Add(colour.Footnote);
        sources.Add(colour.Source);
      }

      // The merged entry is built through the main constructor, so it gets a fresh timestamp
      // rather than one of the inputs' timestamps.
      return new NamedColour(colours[0].Name, colours[0].Colour, alternates, adjectives, importance, String.Join("; ", sources), string.Join("; ", footnotes));
    }

    #endregion
    #region Properties

    public String Name { get; }
    /// <summary>
    /// ToString and Store write this marker in front of the name; FromString and the reader
    /// constructor map it back to an importance.
    /// </summary>
    private string NamePrefix
    {
      get
      {
        switch (Importance)
        {
          case ColourImportance.Primary:
            return String.Empty;
          case ColourImportance.Secondary:
            return IoSecondaryToken;
          case ColourImportance.Obscure:
            return IoObscureToken;
          default:
            return String.Empty;
        }
      }
    }
    /// <summary>
    /// Formatted for display with four leading spaces: a colour whose saturation is exactly zero
    /// shows "none", and any other colour shows its hue rounded to whole degrees, e.g. "    210°".
    /// </summary>
    internal string Hue
    {
      get
      {
        if (this.Colour.GetSaturation().Equals(0))
          return "    none";
        else
          return string.Format("    {0:0}°", this.Colour.GetHue());
      }
    }
    /// <summary>
    /// Luminance scaled to a whole-number percentage, so a luminance of 0.5 shows as "    50%".
    /// </summary>
    internal string Lum
    {
      get { return String.Format("    {0:0}%", 100 * this.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted)); }
    }
    /// <summary>
    /// The type is nullable so that writing null is ignored. Writing false always sets Secondary,
    /// so an Obscure entry becomes Secondary; reading gives false for both Secondary and Obscure.
    /// </summary>
    internal bool? Primary
    {
      get => Importance == ColourImportance.Primary;
      set
      {
        if (!value.HasValue)
          return;

        ColourImportance newImportance = value.Value ? ColourImportance.Primary : ColourImportance.Secondary;
        this.Importance = newImportance;
      }
    }
    /// <summary>
    /// Yields nothing when the array is null, so callers such as TryMerge can union it without a
    /// null check.
    /// </summary>
    public IEnumerable<String> Alternates
    {
      get
      {
        if (_alternates == null)
          yield break;
        for (int i = 0; i < _alternates.Length; i++)
          yield return _alternates[i];
      }
    }
    public IEnumerable<String> Adjectives
    {
      get
      {
        if (_adjectives == null)
          yield break;
        for (int i = 0; i < _adjectives.Length; i++)
          yield return _adjectives[i];
      }
    }
    public ColourImportance Importance { get; set; }
    public Color Colour { get; }
    public String Source { get; }
    public String Footnote { get; }
    public DateTime Timestamp { get; private set; }

    #endregion
    #region String Methods

    /// <summary>
    /// The primary name comes first, then the alternates, all separated by commas; this is the form
    /// ParseNames reads back.
    /// </summary>
    public String ToNamesString()
    {
      return _alternates.IsNullOrEmpty()
        ? Name
        : Name + ", " + String.Join(", ", _alternates);
    }

    public String ToAdjectivesString()
    {
      return _adjectives.IsNullOrEmpty() ? String.Empty : String.Join(", ", _adjectives);
    }

    /// <summary>
    /// Builds the six-field line that FromString reads, joined by '|': prefixed names, adjectives,
    /// source, R,G,B bytes, footnote and timestamp ticks. A Secondary entry named Crimson with the
    /// alternate Scarlet and colour 220,20,60 begins "*Crimson, Scarlet|" and has "220,20,60" as
    /// its fourth field.
    /// </summary>
    public override String ToString()
    {
      var name = NamePrefix + ToNamesString();
      var adjectives = ToAdjectivesString();
      var footNote = Footnote;
      // Tabs and line feeds in the footnote are encoded so the entry stays on one line; FromString
      // decodes them.
      if (!string.IsNullOrEmpty(footNote))
        footNote = footNote.Trim().EncodeWhitespace(WhitespaceType.Tab | WhitespaceType.LineFeed);

      var array = new[]
        {
          name,
          adjectives,
          Source,
          String.Format("{0},{1},{2}", this.Colour.Rb, this.Colour.Gb, this.Colour.Bb),
          footNote,
          Timestamp.Ticks.ToString()
        };
      return String.Join(PatternSeparator.ToString(), array);
    }
    /// <summary>
    /// Fields 0 to 3 are required; the footnote and timestamp are read only if the line has five or
    /// six fields. Importance comes from the marker in the names field, and '*' wins over '~' when
    /// both appear.
    /// </summary>
    public static NamedColour FromString(String line)
    {
      if (String.IsNullOrWhiteSpace(line))
        throw new ArgumentNullException(nameof(line));
      if (!Regex.IsMatch(line, Pattern))
        throw new FormatException($@"Line does not adhere to regex pattern: {Pattern}");

      var items = line.Split(PatternSeparator);
      var names = items[0];
      var adjectives = items[1];
      var source = items[2];
      var rgbString = items[3];

      // Parse the names section
      if (String.IsNullOrWhiteSpace(names))
        throw new FormatException("Names field does not contain textual characters.");
      ColourImportance importance = ColourImportance.Primary;
      if (names.Contains(IoSecondaryToken))
        importance = ColourImportance.Secondary;
      else if (names.Contains(IoObscureToken))
        importance = ColourImportance.Obscure;
      // The markers are removed before the names are parsed so that they cannot end up inside a
      // name.
      names = names.Strip(IoSecondaryToken[0], IoObscureToken[0]);

      // Parse the RGB section
      var rgbSplit = rgbString.Split(new[] {','});
      // The pattern only loosely anchors the three numbers, so the split field is checked again
      // here for its count, integer form and 0 to 255 range.
      if (rgbSplit.Length != 3)
        throw new FormatException(
          "RGB section does not consist of three values separated by commas.");
      if (!Maths.Parse(rgbSplit[0], out int rgbr))
        throw new FormatException("First part of the colour notation is not a valid integer.");
      if (!Maths.Parse(rgbSplit[1], out int rgbg))
        throw new FormatException("Second part of the colour notation is not a valid integer.");
      if (!Maths.Parse(rgbSplit[2], out int rgbb))
        throw new FormatException("Third part of the colour notation is not a valid integer.");
      if (rgbr < 0 || rgbr > 255)
        throw new FormatException("Red channel exceeds the 0~255 range.");
      if (rgbg < 0 || rgbg > 255)
        throw new FormatException("Green channel exceeds the 0~255 range.");
      if (rgbb < 0 || rgbb > 255)
        throw new FormatException("Blue channel exceeds the 0~255 range.");
      // Built with alpha 255, fully opaque, to match the main constructor.
      var colour = Color.FromArgb(rgbr, rgbg, rgbb, 255);

      // Parse the footnote, although it's optional
      string footnote = string.Empty;
      if (items.Length >= 5)
        footnote = items[4];
      footnote = footnote.DecodeWhitespace(WhitespaceType.Tab | WhitespaceType.LineFeed);

      // Parse the timestamp, which is also optional
      var timestamp = DateTime.UtcNow;
      // Stored ticks are used as they are; a missing or unparseable value falls back to the
      // current UTC time.
      if (items.Length >= 6 && long.TryParse(items[5], out long ticks))
        timestamp = new DateTime(ticks);

      // The timestamp is set after construction because the constructor always stamps the current
      // time.
      return new NamedColour(names, adjectives, colour, importance, source, footnote) { Timestamp = timestamp };
    }

    #endregion
    #region IStorable Implementation

    private const String IoNameKey = "Name";
    private const String IoColourKey = "Colour";
    private const String IoSourceKey = "Source";
    private const String IoFootnoteKey = "Footnote";
    private const String IoAdjectiveKey = "Adjective";
    private const String IoAlternateKey = "Alternate";
    private const String IoTimestampKey = "Timestamp";
    private const String IoSecondaryToken = "*";
    private const String IoObscureToken = "~";

    /// <summary>
    /// Writes the name with its importance marker, plus the colour and timestamp. Alternates,
    /// adjectives, source and footnote are written only when non-empty, and the reader constructor
    /// uses HasItem checks to supply fallbacks for them.
    /// </summary>
    public void Store(IWriter writer)
    {
      writer.String(IoNameKey, NamePrefix + Name);
      writer.EtoColor(IoColourKey, Colour);
      writer.DateTime(IoTimestampKey, Timestamp);
      if (!_alternates.IsNullOrEmpty())
        writer.StringArray(IoAlternateKey, _alternates);
      if (!_adjectives.IsNullOrEmpty())
        writer.StringArray(IoAdjectiveKey, _adjectives);
      if (!String.IsNullOrWhiteSpace(Source))
        writer.String(IoSourceKey, Source);
      if (!string.IsNullOrWhiteSpace(Footnote))
        writer.String(IoFootnoteKey, Footnote);
    }

    /// <summary>
    /// Mirrors Store: the marker character picks the importance and is stripped from Name. Absent
    /// optional items become null arrays or empty strings, and an absent timestamp becomes the
    /// current UTC time.
    /// </summary>
    public NamedColour(IReader reader)
    {
      // Names are read back exactly as stored, so a name that is stored and then read still equals
      // the original mixed-case name in TryMerge.
      var name = reader.String(IoNameKey);

      Importance = ColourImportance.Primary;
      if (name.Contains("*"))
        Importance = ColourImportance.Secondary;
      else if (name.Contains("~"))
        Importance = ColourImportance.Obscure;
      Name = name.Strip(IoSecondaryToken[0], IoObscureToken[0]);

      Colour = reader.EtoColor(IoColourKey);
      _adjectives = reader.HasItem(IoAdjectiveKey) ? reader.StringArray(IoAdjectiveKey) : null;
      _alternates = reader.HasItem(IoAlternateKey) ? reader.StringArray(IoAlternateKey) : null;
      Source = reader.HasItem(IoSourceKey) ? reader.String(IoSourceKey) : String.Empty;
      Footnote = reader.HasItem(IoFootnoteKey) ? reader.String(IoFootnoteKey) : String.Empty;
      if (reader.HasItem(IoTimestampKey))
        Timestamp = reader.DateTime(IoTimestampKey);
      else
        Timestamp = DateTime.UtcNow;
    }

    #endregion
  }
}
