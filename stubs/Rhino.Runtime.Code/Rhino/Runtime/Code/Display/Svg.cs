// Stand-in for the host scripting core (Rhino.Runtime.Code): an svg image, kept as its text.

namespace Rhino.Runtime.Code.Display;

public sealed class Svg : IEquatable<Svg>
{
  public static Svg Empty { get; } = new Svg(string.Empty);

  public Svg(string text) { SvgData = text ?? string.Empty; }

  public string SvgData { get; }
  public bool HasImage => SvgData.Length > 0;

  public bool Equals(Svg other) => other is not null && SvgData == other.SvgData;
  public override bool Equals(object obj) => Equals(obj as Svg);
  public override int GetHashCode() => SvgData.GetHashCode();
  public static bool operator ==(Svg a, Svg b) => a is null ? b is null : a.Equals(b);
  public static bool operator !=(Svg a, Svg b) => !(a == b);
}
