/*
 * Describes a font by name, FontSize and FontStyle, and turns the description into an Eto Font
 * when asked. Names starting with "system." or "standard." resolve through fixed aliases. Other
 * names resolve to an exact family match or else to the closest family name by edit distance. The
 * resolved font is cached per thread. Descriptions are immutable: the With and Interpolate methods
 * return this instance or a new one, and IStorable writes and reads the three fields.
 */
using Eto.Drawing;
using GrasshopperIO;
using System.IO;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Skinning;

public sealed class FontDescription : IStorable
{
  public static readonly FontDescription DefaultSans = new FontDescription("Standard.Sans", FontSize.Normal, FontStyle.None);

  public static readonly FontDescription DefaultMono = new FontDescription("Standard.Mono", FontSize.Normal, FontStyle.None);

  /// <summary>
  /// Each thread resolves and caches its own font on its first ToEtoFont call.
  /// </summary>
  private readonly ThreadLocal<Font?> _font = new();

  public FontDescription(string name, FontSize size, FontStyle style = FontStyle.None)
  {
    // Whitespace-only names are rejected too, with ArgumentNullException.
    if (string.IsNullOrWhiteSpace(name))
    {
      throw new ArgumentNullException(nameof(name));
    }

    Name = name;
    Size = size;
    Style = style;
  }

  public string Name { get; }

  public FontSize Size { get; }

  public FontStyle Style { get; }

  public FontDescription WithSize(FontSize size)
  {
    if (Size.Equals(size))
    {
      return this;
    }

    return new FontDescription(Name, size, Style);
  }

  public FontDescription WithStyle(FontStyle style)
  {
    if (Style == style)
    {
      return this;
    }

    return new FontDescription(Name, Size, style);
  }

  /// <summary>
  /// Not a blend: a factor below 0.5 keeps this description's name, style and size, and 0.5 or more
  /// takes other's. For example, 0.4 gives a copy of this description and 0.6 a copy of other's
  /// values, while exactly 0 or 1 returns an existing instance.
  /// </summary>
  public FontDescription Interpolate(FontDescription other, float factor)
  {
    if (ReferenceEquals(this, other))
    {
      return this;
    }

    if (factor.Equals(0.0f))
    {
      return this;
    }

    if (factor.Equals(1.0f))
    {
      return other;
    }

    var name = factor < 0.5f ? Name : other.Name;
    var style = factor < 0.5f ? Style : other.Style;
    var size = factor < 0.5 ? Size : other.Size;

    return new FontDescription(name, size, style);
  }



  public Font ToEtoFont()
  {
    // IsValueCreated is tracked per thread, so the first call on each thread resolves the font.
    // The name prefixes match without regard to case.
    if (!_font.IsValueCreated)
    {
      Font? typeface = null;

      if (Name.StartsWith("system.", StringComparison.OrdinalIgnoreCase))
      {
        typeface = TryCreateSystemFont(Name, Size);
      }

      else if (Name.StartsWith("standard.", StringComparison.OrdinalIgnoreCase))
      {
        typeface = TryCreateStandardFont(Name, Size, Style);
      }

      // Names matching no system or standard alias fall back to a lookup by family name.
      if (typeface is null)
      {
        var family = TryFindFontFamily(Name);
        if (family is null)
        {
          typeface = new Font(SystemFont.Default, StandardFonts.Size(Size));
        }

        else
        {
          typeface = new Font(family, StandardFonts.Size(Size), Style);
        }
      }

      _font.Value = typeface;
      return typeface;
    }

    return _font.Value!;
  }

  private static Font? TryCreateSystemFont(string name, FontSize size)
  {
    // Aliases are compared in upper case. CONTROL, MENU and LABEL share the label font, and TITLE
    // and TITLEBAR share the title bar font.
    switch (name.ToUpperInvariant())
    {
      case "SYSTEM.DEFAULT":
        return new Font(SystemFont.Default, StandardFonts.Size(size));

      case "SYSTEM.CONTROL":
      case "SYSTEM.MENU":
      case "SYSTEM.LABEL":
        return new Font(SystemFont.Label, StandardFonts.Size(size));

      case "SYSTEM.TITLE":
      case "SYSTEM.TITLEBAR":
        return new Font(SystemFont.TitleBar, StandardFonts.Size(size));

      case "SYSTEM.TOOLTIP":
        return new Font(SystemFont.ToolTip, StandardFonts.Size(size));

      case "SYSTEM.BOLD":
        return new Font(SystemFont.Bold, StandardFonts.Size(size));

      case "SYSTEM.ITALIC":
        // Italic takes the bold system font's family, size and decoration and switches the style
        // to Italic.
        var regular = new Font(SystemFont.Bold, StandardFonts.Size(size));
        return new Font(regular.Family, regular.Size, FontStyle.Italic, regular.FontDecoration);

      default:
        return null;
    }
  }

  private static Font? TryCreateStandardFont(string name, FontSize size, FontStyle style)
  {
    switch (name.ToUpperInvariant())
    {
      case "STANDARD.SANS":
      case "STANDARD.SANSSERIF":
      case "STANDARD.SANS-SERIF":
        return StandardFonts.Sans(size, style);

      case "STANDARD.SERIF":
        return StandardFonts.Serif(size, style);

      case "STANDARD.MONO":
      case "STANDARD.MONOSPACE":
        return StandardFonts.Mono(size, style);

      case "STANDARD.SCRIPT":
      case "STANDARD.CURSIVE":
        return StandardFonts.Script(size, style);

      default:
        return null;
    }
  }

  private static FontFamily? TryFindFontFamily(string name)
  {
    // An exact family-name match, ignoring case, wins first.
    foreach (var fontFamily in Fonts.AvailableFontFamilies)
    {
      if (string.Equals(fontFamily.Name, name, StringComparison.OrdinalIgnoreCase))
      {
        return fontFamily;
      }
    }

    // Otherwise the family with the smallest Damerau distance below 10 wins, and Sans is returned
    // if none is that close. For example, a distance of 2 beats 3, and on a tie the earlier family
    // stays.
    var best = FontFamilies.Sans;
    var score = 10;
    foreach (var fontFamily in Fonts.AvailableFontFamilies)
    {
      var testScore = Prose.Distance(fontFamily.Name, name, StringComparison.OrdinalIgnoreCase, Prose.StringMetric.Damerau);
      if (testScore >= score)
      {
        continue;
      }

      try
      {
        best = fontFamily;
        score = testScore;
      }
      catch
      {
        // ignored
      }
    }

    return best;
  }

  /// <summary>
  /// Size and Style are written as integers under these keys, which the reader constructor reads
  /// back.
  /// </summary>
  void IStorable.Store(IWriter writer)
  {
    writer.String("Name", Name);
    writer.Integer32("Size", (int)Size);
    writer.Integer32("Style", (int)Style);
  }

  /// <summary>
  /// Checks the name as the public constructor does, but throws IOException instead.
  /// </summary>
  private FontDescription(IReader reader)
  {
    Name = reader.String("Name");
    Size = (FontSize)reader.Integer32("Size");
    Style = (FontStyle)reader.Integer32("Style");

    if (string.IsNullOrWhiteSpace(Name))
    {
      throw new IOException("Font descriptor name is not valid.");
    }

    // A negative Size is rejected. Small, the zero member of FontSize, is accepted, since Store
    // writes it as zero.
    if ((int)Size < 0)
    {
      throw new IOException("Font descriptor size is not valid.");
    }
  }
}
