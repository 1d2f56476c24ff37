/*
 * Supplies the text-type behaviour for plain strings: validation, ordinal equality and ordering,
 * persistence, parsing and formatting with encoded line feeds, and the on-screen value display.
 * Show picks one of two nested display proxies: a compact single-line one, or a multi-line one
 * capped at 32 rows. Both proxies run each line through ToDisplayString in their constructors and
 * cache the result, so drawing only paints prepared text. ToDisplayString names blank strings
 * character by character using the two parallel whitespace tables, and marks leading and trailing
 * spaces and tabs. Its indicator flag makes placeholder text draw fainter.
 */
using System;

using Eto.Drawing;

using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

using GrasshopperIO;

using static Grasshopper2.Prose;

namespace Grasshopper2.Types.Assistants
{
  /// <summary>
  /// Type assistant for generic .NET String objects.
  /// </summary>
  public  sealed class StringTypeAssistant : TypeAssistant<string>
  {
    #region METHODS
    /// <inheritdoc/>
    public override IIcon Icon { get; } = StandardIcons.Parameters.Text;


    /// <inheritdoc/>
    public StringTypeAssistant()
    : base("text")
    {
    }


    /// <inheritdoc/>
    public override bool Test(string instance, out string invalidReason)
    {
      // Validity.Describe appends reasons for any problem to the sentence. An empty sentence
      // therefore means the string passed, and the sentence becomes the reason text through its
      // conversion to string.
      var wrapper = new Sentence();
      Validity.Describe(wrapper, instance, false, false);
      invalidReason = wrapper;
      return wrapper.Count == 0;
    }


    /// <inheritdoc/>
    public override string Copy(string instance) => instance;


    /// <inheritdoc/>
    public override bool Length(string instance, out double length)
    {
      // A null string counts as length zero rather than failing, so this method reports success
      // for every input.
      if (String.IsNullOrEmpty(instance)) length = 0;
      else length = instance.Length;
      return true;
    }


    /// <inheritdoc/>
    public override string DescribePrimary(Pear<string> pear)
    {
      // The order matters: the zero-length check dereferences the item, so the null pear must be
      // handled before it.
      if (pear is null) return "null";
      if (pear.Item.Length == 0) return "empty";
      if (string.IsNullOrWhiteSpace(pear.Item)) return "whitespace";
      // Empty, whitespace-only and single-line strings are handled above and described directly.
      // Only text with line breaks reaches the summary below.
      if (pear.Item.IsSingleLineString()) return pear.Item;

      var lines = pear.Item.SplitLines();
      // The first line is kept and the rest are counted. For example, three lines give "first (+2
      // more lines)", and two lines use the singular form.
      if (2 == lines.Length) return $"{lines[0]} (+1 more line)";
      return $"{lines[0]} (+{lines.Length - 1} more lines)";
    }


    /// <inheritdoc/>
    public override string Format(string instance) => instance.EncodeWhitespace(WhitespaceType.LineFeed);


    /// <inheritdoc/>
    public override Result<string> Parse(string constructor, string text, Pear<string> existing)
    {
      // Decoding is applied only on success, which keeps the failure result intact. It uses the
      // same WhitespaceType as Format, so formatted text parses back to the original.
      var result = Interpret.Text(Fragments.Create(text, Fragmentation.Default));
      if (result.Success)
        result = result.WithValue(result.Value.DecodeWhitespace(WhitespaceType.LineFeed));
      return result;
    }


    /// <inheritdoc/>
    public override bool Same(string a, string b) => string.Equals(a, b, StringComparison.Ordinal);


    /// <inheritdoc/>
    public override int Sort(string a, string b) => string.CompareOrdinal(a, b);


    /// <inheritdoc/>
    public override Text Text(string instance) => $"text:{instance}";


    /// <inheritdoc/>
    public override bool Write(IWriter writer, Name location, string instance)
    {
      // The string is handed to the writer as is, and the write is always reported as successful.
      writer.String(location, instance);
      return true;
    }


    /// <inheritdoc/>
    public override bool Read(IReader reader, Name location, out string instance)
    {
      // The read is always reported as successful. No check is made that the location holds an
      // item.
      instance = reader.String(location);
      return true;
    }


    /// <inheritdoc/>
    public override IValueDisplay Show(Pear<string> pear)
    {
      // A missing pear falls back to the default display with a lazily built description.
      if (pear is null) return new DefaultValueDisplay<string>(pear, this.DescribeLazyBoth(pear));

      var text = pear.Item;
      if (text.IsSingleLineString())
        return new SingleLineDisplayProxy(text);

      // This is reached only when IsSingleLineString rejected the text. A lone whitespace
      // character, such as a single line break, still gets the compact view, where ToDisplayString
      // shows its name.
      if (1 == text.Length && char.IsWhiteSpace(text[0]))
        return new SingleLineDisplayProxy(text);

      return new MultilineDisplayProxy(pear.Item);
    }


    /// <summary>
    /// These names are parallel to _whitespaceChars: the name at index i labels the character at
    /// the same index, and both tables hold 19 entries. Any reordering must change both tables
    /// together.
    /// </summary>
    static readonly string[] _whitespaceNames = new[]
    {
      "null-char",    // '\0'
      "space",        // '\u0020'
      "non-breaking space",    // '\u00A0'
      "thin space",     // '\u2009'
      "mid space",       // '\u2005'
      "thick space",    // '\u2004'
      "figure space",  // '\u2007'
      "en-space", // '\u2002'
      "em-space",  // '\u2003'
      "punctuation space",   // '\u2008'
      "hair space",       // '\u200A'
      "narrow space",    // '\u202F'
      "mathematical space",  // '\u205F'
      "ideographic space",  // '\u3000'
      "zero space", // '\u200B' [this is only a _horizontal_ space,
                    // but given that it is always rendered as zero-width it is
                    // not considered to be a _visual_ whitespace char.]

      "horizontal tab",  // '\u0009'
      "vertical tab",  // '\u000B'
      "line-feed", // '\u000A'
      "return", // '\u000D'
    };
    /// <summary>
    /// This table is searched by ToDisplayString, and a hit gives the index into _whitespaceNames.
    /// </summary>
    static readonly char[] _whitespaceChars = new[]
    {
      '\0',  // '\u0000' [NUL character]
      ' ',  // '\u0020'
      '\u00A0',  // '\u00A0'
      '\u2009',  // '\u2009'
      '\u2005',  // '\u2005'
      '\u2004',  // '\u2004'
      '\u2007',  // '\u2007'
      '\u2002',  // '\u2002'
      '\u2003',  // '\u2003'
      '\u2008',  // '\u2008'
      '\u200A',  // '\u200A'
      '\u202F',  // '\u202F'
      '\u205F',  // '\u205F'
      '\u3000',  // '\u3000'
      '\u200B', // '\u200B' [this is only a _horizontal_ space,
                // but given that it is always rendered as zero-width it is
                // not considered to be a _visual_ whitespace char.]

      '\u0009',  // '\u0009'
      '\u000B',  // '\u000B'
      '\u000A', // '\u000A'
      '\u000D', // '\u000D'
    };
    /// <summary>
    /// The text is trimmed and lower-cased, then matched against a fixed list of words. Each word
    /// maps to the icon of the same name. Any other text gets null, and the single-line display
    /// then draws no icon and keeps its full width.
    /// </summary>
    static IIcon ToDisplayIcon(string text)
    {
      switch (text.ToLowerInvariant().Trim())
      {
        case "pear": return AbstractIcon.FromName("Pear");
        case "lime": return AbstractIcon.FromName("Lime");
        case "lemon": return AbstractIcon.FromName("Lemon");
        case "orange": return AbstractIcon.FromName("Orange");
        case "banana": return AbstractIcon.FromName("Banana");
        case "cherry": return AbstractIcon.FromName("Cherry");
        case "apricot": return AbstractIcon.FromName("Apricot");
        case "kumquat": return AbstractIcon.FromName("Kumquat");
        case "dewberry": return AbstractIcon.FromName("Dewberry");
        case "eggplant": return AbstractIcon.FromName("Eggplant");
      }
      return null;
    }
    /// <summary>
    /// Converts one line into the text to draw. The indicator reports whether the result is a
    /// placeholder rather than the actual content.
    /// </summary>
    static string ToDisplayString(string text, out bool indicator)
    {
      if (string.IsNullOrWhiteSpace(text))
      {
        indicator = true;
        // The null and empty cases are checked inside the blank branch because
        // string.IsNullOrWhiteSpace is also true for both of them.
        if (text is null) return "null";

        if (0 == text.Length) return "empty";

        var items = new string[text.Length];
        for (int i = 0; i < text.Length; i++)
        {
          // Each character is named separately and the names are joined with '+', so " \t" becomes
          // "space+horizontal tab". A whitespace character missing from the table is shown as
          // "whitespace".
          var idx = _whitespaceChars.FirstIndexOf(text[i]);
          if (idx >= 0) items[i] = _whitespaceNames[idx];
          else items[i] = "whitespace";
        }
        return string.Join("+", items);
      }

      // Only the leading run and the trailing run of spaces and tabs are made visible: spaces
      // become '·' and tabs become '»'. Each loop stops at the first other character, so inner
      // spaces are left alone.
      var chars = text.ToCharArray();
      for (int i = 0; i < chars.Length; i++)
      {
        if (chars[i] == ' ')
          chars[i] = '·';
        else if (chars[i] == '\t')
          chars[i] = '»';
        else break;
      }
      for (int i = chars.Length - 1; i >= 0; i--)
      {
        if (chars[i] == ' ')
          chars[i] = '·';
        else if (chars[i] == '\t')
          chars[i] = '»';
        else break;
      }

      text = new string(chars);
      // After the edges are marked, any remaining inner tabs are widened to two spaces. For
      // example, "  a\tb " becomes "··a  b·".
      text = text.Replace("\t", "  ");
      indicator = false;
      return text;
    }
    /// <summary>
    /// Draws one line of text at compact height, with an optional icon at the right end.
    /// </summary>
    sealed class SingleLineDisplayProxy : IValueDisplay
    {
      readonly IIcon _icon;
      readonly bool _indicator;
      readonly CachedTrimmedText _line;
      public DisplayHeight Height { get; } = DisplayHeight.Compact;

      public SingleLineDisplayProxy(string line)
      {
        _icon = ToDisplayIcon(line);
        _line = new CachedTrimmedText(ToDisplayString(line, out _indicator));
      }
      void IValueDisplay.Draw(Context context, Font font, Color background, ValueDisplayFrame frame)
      {
        var bounds = frame.Inner;

        if (_icon is object)
        {
          // The icon is a square as tall as the outer frame, centred 10 units in from the inner
          // right edge. The text bounds then lose 20 units of width so the text does not run under
          // the icon.
          var icon_bounds = RectangleF.FromCenter(
            bounds.MiddleRight.Move(-10, 0), new SizeF(frame.Outer.Height, frame.Outer.Height));

          _icon.Draw(new IconContext(context, icon_bounds, background));
          bounds.Width -= 20;
        }

        // Placeholder text, such as "empty" or whitespace names, is drawn at 30% opacity so it is
        // not mistaken for content.
        using (var brush = new SolidBrush(background.Contrast(1f).WithA(_indicator ? 0.3f : 1f)))
          _line.Draw(context.Graphics, brush, font, bounds, -1, 0);
      }
    }
    /// <summary>
    /// Draws one row per line, keeping a per-row flag for rows that should be drawn faintly.
    /// </summary>
    sealed class MultilineDisplayProxy : IValueDisplay
    {
      readonly bool[] _indicators;
      readonly CachedTrimmedText[] _lines;
      public MultilineDisplayProxy(string value)
      {
        var lines = value.SplitLines();
        _indicators = new bool[lines.Length];

        // Long text is cut to 32 rows: the first 30 lines, an omission marker, then the last line.
        // For example, 40 lines give 40 - 32 + 1 = 9 omitted, which matches the 31 lines actually
        // shown.
        if (lines.Length > 32)
        {
          var shortened = new string[32];
          // The flag array is reallocated to match the 32-row length. The marker row is flagged so
          // that it draws faintly.
          _indicators = new bool[32];
          Array.Copy(lines, shortened, 30);
          shortened[30] = $"  ↓  ({lines.Length - 32 + 1} lines omitted)";
          _indicators[30] = true;
          shortened[31] = lines.Last();

          lines = shortened;
        }

        _lines = new CachedTrimmedText[lines.Length];
        for (int i = 0; i < lines.Length; i++)
        {
          _lines[i] = new CachedTrimmedText(ToDisplayString(lines[i], out var indicator));
          // A flag that is already set, such as the omission marker's, is never cleared by the
          // line's own indicator.
          if (!_indicators[i])
            _indicators[i] = indicator;
        }

        // The display height is one unit per row, which matches the row stepping in Draw.
        Height = DisplayHeight.Custom(lines.Length);
      }

      public DisplayHeight Height { get; }

      void IValueDisplay.Draw(Context context, Font font, Color background, ValueDisplayFrame frame)
      {
        var graph = context.Graphics;
        var size = DataPanelAttributes.SizeUnit;

        var bounds = frame.Inner;
        // Each row is one SizeUnit tall and starts directly below the previous one.
        bounds.Height = size;

        using (var brush = new SolidBrush(background.Contrast(1f)))
        using (var brush2 = new SolidBrush(background.Contrast(0.3f)))
          for (int i = 0; i < _lines.Length; i++)
          {
            // Flagged rows use the 0.3-contrast brush, so placeholders and the omission marker
            // appear dimmer than real lines.
            _lines[i].Draw(graph, _indicators[i] ? brush2 : brush, font, bounds, -1, 0);
            bounds.Y += size;
          }
      }
    }
    #endregion
  }
}
