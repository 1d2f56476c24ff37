using Rhino.Geometry;

namespace Grasshopper2.Geometry.Clipper;

// One piece of a curve or circle around a point, given exactly.
internal readonly struct Primitive {
  Primitive(bool isCircle, long a, long b, double value, double growth) {
    IsCircle = isCircle;
    A = a;
    B = b;
    Value = value;
    Growth = growth;
  }

  public static Primitive Line(long a, long b, double offset)
    => new(false, a, b, offset, 1);

  /// <summary>
  /// A and B are both the centre, so a circle has no direction.
  /// </summary>
  public static Primitive Circle(long centre, double radius, double growth)
    => new(true, centre, centre, radius, growth);

  public bool IsCircle { get; }

  public long A { get; }
  public long B { get; }

  // Line: distance. Circle: radius.
  public double Value { get; }

  // How much `Value` changes per unit of offset.
  public double Growth { get; }
  /// <summary>
  /// A circle whose radius has shrunk below 1e-9 is treated as a bare point.
  /// </summary>
  public bool IsPoint => IsCircle && Value < 1e-9;

  /// <summary>
  /// Line d=2 shifted by 3 gives d=5; a circle r=2 with growth -1 shifted by 3 gives r=-1.
  /// </summary>
  public Primitive Shift(double delta)
    => new(IsCircle, A, B, Value + Growth * delta, Growth);

  public override string ToString() => IsCircle
    ? $"Circle({A}, r={Value})"
    : $"Line({A}->{B}, d={Value})";
}
