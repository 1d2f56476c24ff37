// Stand-in for the host scripting core (Rhino.Runtime.Code): the look of a code editor (appearance, font, error colours). A value not set (null) leaves the one below it; ^ lays themes over others.
using Rhino.Runtime.Code.Display;

namespace Rhino.Runtime.Code.Editing;

public class EditorTheme : IEquatable<EditorTheme>, ISerializable
{
  /// <summary>A theme with nothing set (a new instance each time, so it can be filled in).</summary>
  public static EditorTheme Empty => new EditorTheme();

  public Appearance? Appearance { get; set; }
  public Font? Font { get; set; }
  public Color? BackgroundReadOnly { get; set; }
  public Color? ErrorMessage { get; set; }
  public Color? ErrorMarker { get; set; }
  public Color? ErrorLine { get; set; }

  public static EditorTheme operator ^(EditorTheme a, EditorTheme b)
    => new EditorTheme
    {
      Appearance = b?.Appearance ?? a?.Appearance,
      Font = b?.Font ?? a?.Font,
      BackgroundReadOnly = b?.BackgroundReadOnly ?? a?.BackgroundReadOnly,
      ErrorMessage = b?.ErrorMessage ?? a?.ErrorMessage,
      ErrorMarker = b?.ErrorMarker ?? a?.ErrorMarker,
      ErrorLine = b?.ErrorLine ?? a?.ErrorLine,
    };

  public bool Equals(EditorTheme other)
    => other is not null && Appearance == other.Appearance && Font == other.Font
    && BackgroundReadOnly == other.BackgroundReadOnly && ErrorMessage == other.ErrorMessage
    && ErrorMarker == other.ErrorMarker && ErrorLine == other.ErrorLine;

  public override bool Equals(object obj) => Equals(obj as EditorTheme);
  public override int GetHashCode() => (Appearance, Font, BackgroundReadOnly, ErrorMessage, ErrorMarker, ErrorLine).GetHashCode();
  public static bool operator ==(EditorTheme a, EditorTheme b) => a is null ? b is null : a.Equals(b);
  public static bool operator !=(EditorTheme a, EditorTheme b) => !(a == b);

  public void Read(IReader reader)
  {
    if (reader.TryReadEnum<Appearance>("appearance", out var appearance)) Appearance = appearance;
    if (reader.TryReadString("fontFamily", out var family) && reader.TryReadDouble("fontSize", out var size)) Font = new Font(family, (float)size);
  }

  public void Write(IWriter writer)
  {
    if (Appearance.HasValue) writer.WriteEnum("appearance", Appearance.Value);
    if (Font is { } font)
    {
      writer.WriteString("fontFamily", font.Family);
      writer.WriteDouble("fontSize", font.Size);
    }
  }
}
