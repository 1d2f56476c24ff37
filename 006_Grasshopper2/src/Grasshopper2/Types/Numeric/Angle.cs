using System;
using System.Globalization;
using Grasshopper2.Parsing;
using GrasshopperIO;

namespace Grasshopper2.Types.Numeric;

/// <summary>
/// An angle: a value together with the unit it is stated in. Conversions to other units go
/// through radians. Seximal angles hold their value in degrees.
/// </summary>
[IoId("00000000-8a41-4b2f-9c6d-1e5b7f3a0d29")]
public readonly partial struct Angle : IStorable, IEquatable<Angle>, IComparable<Angle>
{
  public Angle(double value, AngleKind kind)
  {
    AngleValue = value;
    Kind = kind;
  }

  public Angle(IReader reader)
  {
    AngleValue = reader.Number64("Value");
    Kind = (AngleKind)reader.Integer32("Kind");
  }

  public void Store(IWriter writer)
  {
    writer.Number64("Value", AngleValue);
    writer.Integer32("Kind", (int)Kind);
  }

  /// <summary>
  /// The value in the unit of <see cref="Kind"/>.
  /// </summary>
  public double AngleValue { get; }

  /// <summary>
  /// The unit the angle is stated in.
  /// </summary>
  public AngleKind Kind { get; }

  public static Angle FromRadians(double radians) => new Angle(radians, AngleKind.Radian);
  public static Angle FromDegrees(double degrees) => new Angle(degrees, AngleKind.Degree);
  public static Angle FromTurns(double turns) => new Angle(turns, AngleKind.Turn);
  /// <summary>
  /// An angle in degrees that is shown as degrees, arc-minutes and arc-seconds.
  /// </summary>
  public static Angle FromSeximal(double degrees) => new Angle(degrees, AngleKind.Seximal);
  /// <summary>
  /// The angle of a slope given as a percentage: 100% is 45 degrees.
  /// </summary>
  public static Angle FromSlope(double percentage) => new Angle(Math.Atan(percentage / 100.0), AngleKind.Radian);

  /// <summary>
  /// One full turn.
  /// </summary>
  public static Angle Full => new Angle(1.0, AngleKind.Turn);

  public double Radians => ToRadians(AngleValue, Kind);
  public double Degrees => Radians * (180.0 / Math.PI);
  public double Turns => Radians / (2.0 * Math.PI);
  public double Grade => FromRadians(Radians, AngleKind.Grade);
  public double Spread => FromRadians(Radians, AngleKind.Spread);

  /// <summary>
  /// The same rotation reduced into a single turn, from zero up to a full turn.
  /// </summary>
  public Angle Reduced => ReduceToFull();

  /// <summary>
  /// The same rotation reduced into a single turn, from zero up to a full turn, in the same unit.
  /// </summary>
  public Angle ReduceToFull()
  {
    double turns = Turns;
    turns -= Math.Floor(turns);
    return MatchUnit(FromTurns(turns), Kind);
  }

  /// <summary>
  /// The same rotation reduced to more than minus half a turn and at most half a turn, in the
  /// same unit.
  /// </summary>
  public Angle ReduceToHalf()
  {
    double turns = Turns;
    turns -= Math.Floor(turns);
    if (turns > 0.5)
      turns -= 1.0;
    return MatchUnit(FromTurns(turns), Kind);
  }

  private static double ToRadians(double value, AngleKind kind)
  {
    switch (kind)
    {
      case AngleKind.Radian: return value;
      case AngleKind.Degree:
      case AngleKind.Seximal: return value * (Math.PI / 180.0);
      case AngleKind.Turn: return value * (2.0 * Math.PI);
      case AngleKind.Grade: return value * (Math.PI / 200.0);
      case AngleKind.Spread: return Math.Asin(Math.Sqrt(value));
      default: throw new UnknownAngleKindException(kind);
    }
  }

  private static double FromRadians(double radians, AngleKind kind)
  {
    switch (kind)
    {
      case AngleKind.Radian: return radians;
      case AngleKind.Degree:
      case AngleKind.Seximal: return radians * (180.0 / Math.PI);
      case AngleKind.Turn: return radians / (2.0 * Math.PI);
      case AngleKind.Grade: return radians * (200.0 / Math.PI);
      case AngleKind.Spread:
        double sine = Math.Sin(radians);
        return sine * sine;
      default: throw new UnknownAngleKindException(kind);
    }
  }

  /// <summary>
  /// The same angle stated in another unit.
  /// </summary>
  public static Angle MatchUnit(Angle angle, AngleKind kind)
  {
    if (angle.Kind == kind)
      return angle;
    return new Angle(FromRadians(angle.Radians, kind), kind);
  }

  /// <summary>
  /// Parses angle notation such as '90°', '1.5 rad' or '0.25 turn'.
  /// </summary>
  public static bool TryParse(string text, out Angle angle)
  {
    angle = default;
    if (string.IsNullOrWhiteSpace(text))
      return false;

    var result = Interpret.Angle(Fragments.Create(text));
    if (!result.Success)
      return false;

    angle = result.Value;
    return true;
  }

  /// <summary>
  /// Angles are equal when they are the same rotation; precise equality also asks for the same
  /// unit and value.
  /// </summary>
  public bool Equals(Angle other, bool precise)
  {
    if (precise)
      return Kind == other.Kind && AngleValue.Equals(other.AngleValue);
    return Radians.Equals(other.Radians);
  }

  public bool Equals(Angle other) => Equals(other, false);
  public override bool Equals(object obj) => obj is Angle other && Equals(other);
  public override int GetHashCode() => Radians.GetHashCode();
  public int CompareTo(Angle other) => Radians.CompareTo(other.Radians);

  /// <summary>
  /// Sums and differences are stated in the unit of the left operand.
  /// </summary>
  public static Angle operator +(Angle a, Angle b) => Combine(a, b, +1.0);
  public static Angle operator -(Angle a, Angle b) => Combine(a, b, -1.0);
  public static Angle operator -(Angle a) => Scale(a, -1.0);
  public static Angle operator *(Angle a, double factor) => Scale(a, factor);
  public static Angle operator *(double factor, Angle a) => Scale(a, factor);
  public static Angle operator /(Angle a, double divisor) => Scale(a, 1.0 / divisor);

  private static Angle Combine(Angle a, Angle b, double sign)
  {
    // Spread is not proportional to the rotation, so it is summed in radians.
    if (a.Kind == AngleKind.Spread)
      return MatchUnit(FromRadians(a.Radians + sign * b.Radians), AngleKind.Spread);
    return new Angle(a.AngleValue + sign * MatchUnit(b, a.Kind).AngleValue, a.Kind);
  }

  private static Angle Scale(Angle a, double factor)
  {
    if (a.Kind == AngleKind.Spread)
      return MatchUnit(FromRadians(a.Radians * factor), AngleKind.Spread);
    return new Angle(a.AngleValue * factor, a.Kind);
  }

  public static bool operator ==(Angle a, Angle b) => a.Equals(b);
  public static bool operator !=(Angle a, Angle b) => !a.Equals(b);

  /// <summary>
  /// Angle notation that <see cref="TryParse"/> reads back: radians and turns with their unit
  /// word, every other kind in degrees.
  /// </summary>
  public override string ToString()
  {
    switch (Kind)
    {
      case AngleKind.Radian: return AngleValue.ToString(CultureInfo.InvariantCulture) + " rad";
      case AngleKind.Turn: return AngleValue.ToString(CultureInfo.InvariantCulture) + " turn";
      default: return Degrees.ToString(CultureInfo.InvariantCulture) + "°";
    }
  }
}
