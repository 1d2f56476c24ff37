/*
 * Immutable 2D constraint point carrying an id, a type and an error value; changes go through the
 * With methods, which return new instances. The Origin type is special: it cannot be assigned or
 * removed, and an Origin node ignores location changes. Fixed and Origin nodes both count as
 * fixed.
 */
using System;
using Rhino.Geometry;

namespace Grasshopper2.Types.Constraints;

public sealed class Node
{
  public readonly Guid Id;
  public readonly NodeType Type;
  public readonly double Error;

  public readonly Point2d Location;

  /// <summary>
  /// Each access builds a new instance; Unset has an empty id, an unset location and NaN error.
  /// </summary>
  public static Node Unset => new Node(Guid.Empty, Point2d.Unset, double.NaN, NodeType.Free);
  public static Node Origin => new Node(OriginId, Point2d.Origin, 0.0, NodeType.Origin);
  public static readonly Guid OriginId = new Guid("00000000-0000-0000-0000-000000000001");

  #region Constructors
  /// <summary>
  /// An empty id is replaced by a fresh Guid, and an invalid location throws.
  /// </summary>
  public static Node CreateFixed(Point2d location, Guid id = default)
  {
    if (id == Guid.Empty) id = Guid.NewGuid();
    if (!location.IsValid) throw new ArgumentException("Only valid nodes may be constructed.");

    return new Node(id, location, 0.0, NodeType.Fixed);
  }

  public static Node CreateFree(Point2d location, Guid id = default)
  {
    if (id == Guid.Empty) id = Guid.NewGuid();
    if (!location.IsValid) throw new ArgumentException("Only valid nodes may be constructed.");

    return new Node(id, location, 0.0, NodeType.Free);
  }
  #endregion

  #region Methods
  private Node(Guid id, Point2d location, double error, NodeType type)
  {
    Id = id;
    Type = type;
    Error = error;
    Location = location;
  }

  public static implicit operator Guid(Node node) => node.Id;

  public bool IsValid => Location.IsValid;
  public bool CanMove => Type != NodeType.Origin && Type != NodeType.Fixed;
  public bool IsFixed => Type == NodeType.Origin || Type == NodeType.Fixed;

  /// <summary>
  /// Squared distance; for Location (0,0) and point (3,4) it is 25, and Distance gives 5.
  /// </summary>
  public double Quadrance(Point2d point)
  {
    double dx = Location.X - point.X;
    double dy = Location.Y - point.Y;

    return dx * dx + dy * dy;
  }
  public double Distance(Point2d point) => Math.Sqrt(Quadrance(point));

  /// <summary>
  /// Returns the same instance when the type is unchanged, and throws when Origin would be assigned
  /// or removed.
  /// </summary>
  public Node WithType(NodeType type)
  {
    if (type == Type) return this;
    if (type == NodeType.Origin || Type == NodeType.Origin)
      throw new ArgumentException("The 'origin' type may neither be assigned nor removed.");

    return new Node(Id, Location, Error, type);
  }
  /// <summary>
  /// Origin nodes come back unchanged. A negative or NaN error keeps the current one, since NaN
  /// &gt;= 0 is false.
  /// </summary>
  public Node WithLocation(Point2d location, double error = double.NaN)
  {
    if (Type == NodeType.Origin) return this;
    return new Node(Id, location, error >= 0 ? error : Error, Type);
  }
  #endregion
}
