/*
 * An immutable value that holds a graph's visible x and y ranges, its aspect ratio and its axis
 * locks, with value equality and storage. The main constructor makes both intervals increasing and
 * clips the ratio to between 1e-6 and 1e6, and the With* methods build modified copies through
 * that constructor so their results are normalised too. The hash is computed once per construction
 * and cached in _hash.
 */
using System;

using GrasshopperIO;

using Grasshopper2.Extensions;

using Rhino.Geometry;

namespace Grasshopper2.UI.Graphing;

/// <summary>
/// The constraints applied to the bounds of a graph.
/// </summary>
public readonly struct GraphConstraints
  : IEquatable<GraphConstraints>, IStorable
{
  /// <summary>
  /// Ratio 1, both axes spanning 0 to 1, neither locked.
  /// </summary>
  public static GraphConstraints Default
  {
    get
    {
      return new GraphConstraints
      (
        ratio: 1.0,
        x: new Interval(0.0, 1.0), lockX: false,
        y: new Interval(0.0, 1.0), lockY: false
      );
    }
  }

  /// <summary>
  /// X divided by Y
  /// </summary>
  public readonly double Ratio;

  /// <summary>
  /// The domain of the visible area.
  /// </summary>
  public readonly Interval X;

  /// <summary>
  /// Whether or not the domain can be adjusted.
  /// </summary>
  public readonly bool LockX;

  /// <summary>
  /// The co-domain of the visible area.
  /// </summary>
  public readonly Interval Y;

  /// <summary>
  /// Whether or not the co-domain can be adjusted.
  /// </summary>
  public readonly bool LockY;

  public GraphConstraints(double ratio, Interval x, bool lockX, Interval y, bool lockY)
  {
    x.MakeIncreasing();
    y.MakeIncreasing();

    ratio = Maths.Clip(ratio, 1e-6, 1e6);

    Ratio = ratio;
    X = x;
    Y = y;
    LockX = lockX;
    LockY = lockY;

    _hash = ComputeHash(Ratio, X, Y, LockX, LockY);
  }

  /// <summary>
  /// Unlike the main constructor, this one uses the stored values as read, without making the
  /// intervals increasing or clipping the ratio.
  /// </summary>
  public GraphConstraints(IReader reader)
  {
    Ratio = reader.Number64("Ratio");
    X = reader.Interval("X");
    Y = reader.Interval("Y");
    LockX = reader.Boolean("LockX");
    LockY = reader.Boolean("LockY");

    _hash = ComputeHash(Ratio, X, Y, LockX, LockY);
  }

  /// <summary>
  /// Builds round-trip text from every field that Equals compares and hashes that text.
  /// </summary>
  private static int ComputeHash(double ratio, Interval x, Interval y, bool lockX, bool lockY)
  {
    string text =
    $"{ratio:R}," +
    $"{x.T0:R}," +
    $"{x.T1:R}," +
    $"{y.T0:R}," +
    $"{y.T1:R}," +
    $"{lockX}," +
    $"{lockY}";

    return text.GetHashCode();
  }

  public void Store(IWriter writer)
  {
    writer.Number64("Ratio", Ratio);
    writer.Interval("X", X);
    writer.Interval("Y", Y);
    writer.Boolean("LockX", LockX);
    writer.Boolean("LockY", LockY);
  }

  /// <summary>
  /// Each With* method copies all other fields; WithDomain and WithCodomain replace an axis and its
  /// lock together.
  /// </summary>
  public GraphConstraints WithRatio(double ratio)
  {
    return new GraphConstraints(ratio, X, LockX, Y, LockY);
  }

  public GraphConstraints WithLock(bool lockX, bool lockY)
  {
    return new GraphConstraints(Ratio, X, lockX, Y, lockY);
  }

  public GraphConstraints WithDomain(Interval domain, bool lockX)
  {
    return new GraphConstraints(Ratio, domain, lockX, Y, LockY);
  }

  public GraphConstraints WithCodomain(Interval codomain, bool lockY)
  {
    return new GraphConstraints(Ratio, X, LockX, codomain, lockY);
  }

  #region eq and hash

  public override bool Equals(object? obj)
  {
    if (obj is GraphConstraints other)
      return Equals(other);

    return false;
  }

  public bool Equals(GraphConstraints other)
  {
    return
      LockX == other.LockX &&
      LockY == other.LockY &&
      X.Equals(other.X) &&
      Y.Equals(other.Y) &&
      Ratio.Equals(other.Ratio);
  }

  private readonly int _hash;

  public override int GetHashCode()
  {
    return _hash;
  }

  public static bool operator ==(GraphConstraints a, GraphConstraints b)
  {
    return a.Equals(b);
  }

  public static bool operator !=(GraphConstraints a, GraphConstraints b)
  {
    return !a.Equals(b);
  }

  #endregion
}
