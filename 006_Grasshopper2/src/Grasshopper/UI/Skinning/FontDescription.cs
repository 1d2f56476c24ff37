/*
 * Names a font by string, size class and style, and resolves it lazily into an Eto Font. Names
 * beginning with "system." or "standard." select platform system fonts or standard families. Any
 * other name, or an unknown keyword after those prefixes, is looked up among installed families,
 * first exactly and then by closest spelling. The resolved Font is cached per thread, so each
 * thread builds its own on first call. Descriptions are immutable and blend by switching wholesale
 * at the halfway point.
 */
using System;
using System.Threading;
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper.UI.Skinning
{
  public sealed class FontDescription : IStorable
  {
    public FontDescription(string name, FontSize size, FontStyle style = FontStyle.None)
    {
      // Null or whitespace-only names are rejected here and again when reading.
      if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));

      Name = name;
      Size = size;
      Style = style;
    }

    public string Name { get; }

    public FontSize Size { get; }

    public FontStyle Style { get; }

    public FontDescription WithSize(FontSize size)
    {
      // Returns the same instance when nothing changes, which keeps its already filled font cache.
      return Size.Equals(size) ? this : new FontDescription(Name, size, Style);
    }

    public FontDescription WithStyle(FontStyle style)
    {
      return Style == style ? this : new FontDescription(Name, Size, style);
    }

    public FontDescription Interpolate(FontDescription other, float factor)
    {
      if (ReferenceEquals(this, other)) return this;
      if (factor.Equals(0.0f)) return this;
      if (factor.Equals(1.0f)) return other;

      // Name, style and size cannot be blended, so each switches to the other description at
      // factor 0.5; at 0.49 this font is kept.
      var name = (factor < 0.5f) ? Name : other.Name;
      var style = (factor < 0.5f) ? Style : other.Style;
      var size = (factor < 0.5) ? Size : other.Size;
      return new FontDescription(name, size, style);
    }
    public Font ToEtoFont()
    {
      // The cache is per thread, so the lookup below runs once for each thread that asks for this
      // font.
      if (_font.IsValueCreated)
        return _font.Value;

      Font font = null;

      // The prefix checks ignore case, so "System.Label" and "SYSTEM.LABEL" match alike.
      if (Name.StartsWith("system.", StringComparison.OrdinalIgnoreCase))
        font = TryCreateSystemFont(Name, Size);
      else if (Name.StartsWith("standard.", StringComparison.OrdinalIgnoreCase))
        font = TryCreateStandardFont(Name, Size, Style);

      // Also reached when a prefixed name has no matching keyword, such as "standard.fantasy".
      // Such a name is then searched as a whole family name.
      if (font is null)
      {
        var family = TryFindFontFamily(Name);
        if (family is null)
          font = new Font(SystemFont.Default, Eto.Drawing.StandardFonts.Size(Size));
        else
          font = new Font(family, Eto.Drawing.StandardFonts.Size(Size), Style);
      }

      _font.Value = font;
      return font;
    }

    private static Font TryCreateSystemFont(string name, FontSize size)
    {
      // System fonts take only the size; Style is not applied on this path.
      switch (name.ToUpperInvariant())
      {
        case "SYSTEM.DEFAULT":
          return new Font(SystemFont.Default, Eto.Drawing.StandardFonts.Size(size));

        case "SYSTEM.CONTROL":
        case "SYSTEM.MENU":
        case "SYSTEM.LABEL":
          return new Font(SystemFont.Label, Eto.Drawing.StandardFonts.Size(size));

        case "SYSTEM.TITLE":
        case "SYSTEM.TITLEBAR":
          return new Font(SystemFont.TitleBar, Eto.Drawing.StandardFonts.Size(size));

        case "SYSTEM.TOOLTIP":
          return new Font(SystemFont.ToolTip, Eto.Drawing.StandardFonts.Size(size));

        case "SYSTEM.BOLD":
          return new Font(SystemFont.Bold, Eto.Drawing.StandardFonts.Size(size));

        case "SYSTEM.ITALIC":
          {
            // Italic starts from the bold system font and keeps its family, size and decoration,
            // but sets the style to Italic.
            var oldFont = new Font(SystemFont.Bold, Eto.Drawing.StandardFonts.Size(size));
            return new Font(oldFont.Family, oldFont.Size, FontStyle.Italic, oldFont.FontDecoration);
          }
      }

      return null;
    }

    private static Font TryCreateStandardFont(string name, FontSize size, FontStyle style)
    {
      switch (name.ToUpperInvariant())
      {
        case "STANDARD.SANS":
        case "STANDARD.SANSSERIF":
        case "STANDARD.SANS-SERIF":
          return Eto.Drawing.StandardFonts.Sans(size, style);

        case "STANDARD.SERIF":
          return Eto.Drawing.StandardFonts.Serif(size, style);

        case "STANDARD.MONO":
        case "STANDARD.MONOSPACE":
          return Eto.Drawing.StandardFonts.Mono(size, style);

        case "STANDARD.SCRIPT":
        case "STANDARD.CURSIVE":
          return Eto.Drawing.StandardFonts.Script(size, style);
      }

      return null;
    }

    /// <summary>
    /// Returns the installed family whose name matches exactly, ignoring case. Otherwise it returns
    /// the family with the smallest Damerau distance below 10, where a swapped pair of letters
    /// counts as 1. If no family is that close, it returns the sans family.
    /// </summary>
    private static FontFamily TryFindFontFamily(string name)
    {
      // First, try to find the right family _exactly_ by name.
      foreach (var family in Fonts.AvailableFontFamilies)
      {
        if (string.Equals(family.Name, name, StringComparison.OrdinalIgnoreCase))
          return family;
      }

      // Next, attempt fuzzy matching of families by name.
      var best = FontFamilies.Sans;
      var bestScore = 10;

      foreach (var family in Fonts.AvailableFontFamilies)
      {
        var dist = Prose.Distance(family.Name, name, StringComparison.OrdinalIgnoreCase, Prose.StringMetric.Damerau);
        // Only a strictly smaller distance replaces the best, so on a tie the family found first
        // is kept.
        if (dist >= bestScore) continue;

        try { best = family;  bestScore = dist; }
        catch { }
      }

      return best;
    }
    void IStorable.Store(IWriter writer)
    {
      // The keys are the property names, so renaming a property changes its stored key.
      writer.String(nameof(Name), Name);
      writer.Integer32(nameof(Size), (int)Size);
      writer.Integer32(nameof(Style), (int)Style);
    }

    private FontDescription(IReader reader)
    {
      Name = reader.String(nameof(Name));
      Size = (FontSize)reader.Integer32(nameof(Size));
      Style = (FontStyle)reader.Integer32(nameof(Style));

      if (string.IsNullOrWhiteSpace(Name))
        throw new System.IO.IOException("Font descriptor name is not valid.");

      // A negative size is rejected as corrupt data.
      if (Size < 0)
        throw new System.IO.IOException("Font descriptor size is not valid.");
    }

    public static readonly FontDescription DefaultSans = new FontDescription("Standard.Sans", FontSize.Normal);
    public static readonly FontDescription DefaultMono = new FontDescription("Standard.Mono", FontSize.Normal);

    /// <summary>
    /// One cache slot per thread; this cache never shares a Font between threads.
    /// </summary>
    private readonly ThreadLocal<Font> _font = new ThreadLocal<Font>();
  }
}
