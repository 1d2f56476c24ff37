// Stand-in for the host SDK: Rhino.Geometry.Vector2f (a vector in 2D, single precision).
using System;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Vector2f : IEquatable<Vector2f>
  {
    public Vector2f(float x, float y) { X = x; Y = y; }

    public float X { get; set; }
    public float Y { get; set; }

    public bool Equals(Vector2f other) => X == other.X && Y == other.Y;
    public override bool Equals(object obj) => obj is Vector2f p && Equals(p);
    public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
  }
}
