// Stand-in for the host scripting core (Rhino.Runtime.Code): a colour (alpha, red, green, blue).

namespace Rhino.Runtime.Code.Display;

public readonly struct Color : IEquatable<Color>
{
  public Color(byte alpha, byte red, byte green, byte blue)
  {
    Alpha = alpha;
    Red = red;
    Green = green;
    Blue = blue;
  }

  public byte Alpha { get; }
  public byte Red { get; }
  public byte Green { get; }
  public byte Blue { get; }

  public bool Equals(Color other) => Red == other.Red && Green == other.Green && Blue == other.Blue && Alpha == other.Alpha;
  public override bool Equals(object obj) => obj is Color c && Equals(c);
  public override int GetHashCode() => (Red, Green, Blue, Alpha).GetHashCode();
  public static bool operator ==(Color a, Color b) => a.Equals(b);
  public static bool operator !=(Color a, Color b) => !a.Equals(b);
  public override string ToString() => $"#{Alpha:X2}{Red:X2}{Green:X2}{Blue:X2}";

  /// <summary>The colour as a web hex colour (#RRGGBBAA).</summary>
  public string ToHex() => $"#{Red:X2}{Green:X2}{Blue:X2}{Alpha:X2}";
}
