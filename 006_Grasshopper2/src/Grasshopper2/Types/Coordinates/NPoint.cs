using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Linq;

namespace Grasshopper2.Types.Coordinates
{
  /// <summary>
  /// Simple pointlike structure of arbitrary dimensions.
  /// </summary>
  [IoId("00000000-576B-4E7F-A65D-49587D47A7A0")]
  public readonly struct NPoint : IStorable, IEquatable<NPoint>, IComparable<NPoint>
  {
    readonly double[] _coords;

    /// <summary>
    /// Constructs a new NPoint.
    /// </summary>
    public NPoint(params double[] coordinates)
    {
      // The coordinates are copied, so the caller cannot change this point afterwards.
      _coords = coordinates.Duplicate();
      Dimension = _coords.Length;
    }

    /// <summary>
    /// Constructs a new NPoint from an I/O reader.
    /// </summary>
    public NPoint(IReader reader) : this(reader.Number64Array("c")) { }

    /// <inheritdoc/>
    public void Store(IWriter writer) => writer.Number64Array("c", _coords);

    /// <summary>
    /// Implicit conversion from Point3d to NPoint
    /// </summary>
    public static implicit operator NPoint(Point3d point)
      => new NPoint(point.X, point.Y, point.Z);

    /// <summary>
    /// Gets the number of dimensions.
    /// </summary>
    public int Dimension { get; }
    /// <summary>
    /// Gets the value at the requested dimension.
    /// </summary>
    public double this[int dimension] => _coords[dimension];

    /// <summary>
    /// Converts this NPoint to an array of doubles.
    /// </summary>
    public double[] ToArray() => _coords?.Duplicate() ?? Array.Empty<double>();

    /// <inheritdoc/>
    public override bool Equals(object obj) => obj is NPoint n && Equals(n);

    /// <inheritdoc/>
    public bool Equals(NPoint other)
    {
      // Points of different dimension are never equal. Coordinates are compared exactly, with no
      // tolerance.
      if (Dimension != other.Dimension)
        return false;

      for (int i = 0; i < Dimension; i++)
      {
        if (_coords[i] != other._coords[i])
          return false;
      }
      return true;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
      int h = Dimension.GetHashCode();
      for (int i = 0; i < _coords.Length; i++)
      {
        // Each coordinate is multiplied by its index plus one, so (1,2) and (2,1) usually hash
        // differently.
        h ^= ((i + 1) * _coords[i]).GetHashCode();
      }
      return h;
    }

    /// <inheritdoc/>
    public int CompareTo(NPoint other)
    {
      // Points are ordered coordinate by coordinate. When one point runs out first, the shorter
      // one sorts lower, so (1,2) comes before (1,2,0).
      for (int i = 0; i < Dimension; i++)
      {
        if (i >= other.Dimension)
          return 1;

        int c = this[i].CompareTo(other[i]);
        if (c != 0)
          return c;
      }
      if (Dimension < other.Dimension)
        return -1;

      return 0;
    }

  }
}
