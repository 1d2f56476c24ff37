// Stand-in for the host SDK: Rhino.DocObjects.Font, a font face by name, weight and style. The host's
// font table (installed fonts and their metrics read from the font files) is not here: no font is
// listed as installed and the metrics are 0.
namespace Rhino.DocObjects
{
  public class Font
  {
    public enum FontWeight
    {
      Unset = 0,
      Normal = 400,
      Bold = 700
    }

    public enum FontStyle
    {
      None = 0,
      Italic = 1
    }

    public Font(string familyName, FontWeight weight, FontStyle style, bool underlined, bool strikethrough)
    {
      FamilyName = familyName;
      Weight = weight;
      Style = style;
      Underlined = underlined;
      Strikeout = strikethrough;
    }

    public string FamilyName { get; }
    public FontWeight Weight { get; }
    public FontStyle Style { get; }
    public bool Underlined { get; }
    public bool Strikeout { get; }
    public int UnitsPerEm => 0;
    public int AscentOfCapital => 0;

    public static Font[] InstalledFonts(string familyName) => new Font[0];
    public static Font FromQuartetProperties(string quartetName, bool bold, bool italic) => null;
    public static Font FromRichTextProperties(string richTextFontName, bool bold, bool italic, bool underlined, bool strikethrough) => null;
  }
}
