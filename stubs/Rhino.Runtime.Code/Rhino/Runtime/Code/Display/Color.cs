// Stand-in for the host scripting core (Rhino.Runtime.Code): a colour (red, green, blue, alpha).

namespace Rhino.Runtime.Code.Display;

public readonly struct Color : IEquatable<Color>
{
  public Color(byte r, byte g, byte b, byte a = 255)
  {
    R = r;
    G = g;
    B = b;
    A = a;
  }

  public byte R { get; }
  public byte G { get; }
  public byte B { get; }
  public byte A { get; }

  public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
  public override bool Equals(object obj) => obj is Color c && Equals(c);
  public override int GetHashCode() => (R, G, B, A).GetHashCode();
  public static bool operator ==(Color a, Color b) => a.Equals(b);
  public static bool operator !=(Color a, Color b) => !a.Equals(b);
  public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
}
