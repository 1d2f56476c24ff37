// Stand-in for the host scripting core (Rhino.Runtime.Code): a font, by family, size and style.

namespace Rhino.Runtime.Code.Display;

public struct Font : IEquatable<Font>, ISerializable
{
  public static Font Empty { get; } = new Font(string.Empty, 0);

  public Font(string family, float size)
  {
    Family = family ?? string.Empty;
    Size = size;
  }

  public Font(string family, float size, string style) : this(family, size)
  {
    Style = style ?? string.Empty;
  }

  public string Family { get; private set; }
  public float Size { get; private set; }
  public string Style { get; private set; } = string.Empty;
  public bool IsStyled => !string.IsNullOrEmpty(Style);

  public void Read(IReader reader)
  {
    if (reader.TryReadString("family", out var family)) Family = family;
    if (reader.TryReadDouble("size", out var size)) Size = (float)size;
    if (reader.TryReadString("style", out var style)) Style = style;
  }

  public void Write(IWriter writer)
  {
    writer.WriteString("family", Family);
    writer.WriteDouble("size", Size);
    if (IsStyled) writer.WriteString("style", Style);
  }

  public bool Equals(Font other) => (Family ?? string.Empty) == (other.Family ?? string.Empty) && Size.Equals(other.Size) && (Style ?? string.Empty) == (other.Style ?? string.Empty);
  public override bool Equals(object obj) => obj is Font f && Equals(f);
  public override int GetHashCode() => ((Family ?? string.Empty), Size).GetHashCode();
  public static bool operator ==(Font a, Font b) => a.Equals(b);
  public static bool operator !=(Font a, Font b) => !a.Equals(b);
  public override string ToString() => $"{Family} {Size}";
}
