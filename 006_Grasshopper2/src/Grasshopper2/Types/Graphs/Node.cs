/*
 * An immutable point carrying an optional attribute index, where -1 means none and any lower value
 * is raised to -1. Transforms and With methods return new nodes. Equality and hashing use only the
 * location, so two nodes at the same point with different attributes compare equal.
 */
using System;

using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;

using Rhino.Geometry;

namespace Grasshopper2.Types.Graphs
{
  public readonly struct Node(Point3d location, int attributes) : IEquatable<Node>
  {
    public Node(Point3d location) : this(location, -1)
    {

    }

    /// <summary>
    /// Invalid points are rejected at construction.
    /// </summary>
    public Point3d Location { get; } = location.IsValid ? location : throw new ArgumentException("The location must be a valid point.");
    public int Attributes { get; } = Math.Max(attributes, -1);

    public Node Transform(Transform transform)
    {
      var p = Location;
      p.Transform(transform);
      return new Node(p, Attributes);
    }
    public Node Transform(SpaceMorph transform)
    {
      return new Node(transform.MorphPoint(Location), Attributes);
    }

    public Node WithLocation(Point3d location)
    {
      return new Node(location, Attributes);
    }
    public Node WithAttributes(int attributes)
    {
      return new Node(Location, attributes);
    }

    public override string ToString()
    {
      var x = NumberFormat.Honest.Format(Location.X);
      var y = NumberFormat.Honest.Format(Location.Y);
      var z = NumberFormat.Honest.Format(Location.Z);
      // The attribute index appears after a colon only when one is set.
      return Attributes < 0 ? $"[{x}, {y}, {z}]" : $"[{x}, {y}, {z}]:{Attributes}";
    }

    public override int GetHashCode()
    {
      return Location.GetHashCode();
    }
    public override bool Equals(object obj)
    {
      return obj is Node n && Equals(n);
    }
    public bool Equals(Node other)
    {
      return Location.Equals(other.Location);
    }
  }
}
