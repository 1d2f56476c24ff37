using Grasshopper2.Extensions;
using System.Linq;

namespace Grasshopper2.Types.Constraints;

/// <summary>
/// Represents an undirected edge in the geometric constraint graph.
/// </summary>
public sealed class Edge {
    #region Static methods
    /// <summary>
    /// Creates an unset edge.
    /// </summary>
    public static Edge Unset =>
        new Edge(EdgeType.None, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, construction: false);

    /// <summary>
    /// Creates a new line edge.
    /// </summary>
    /// <param name="nodeFrom">Start node.</param>
    /// <param name="nodeTo">End node.</param>
    /// <param name="construction">True if this is a construction edge.</param>
    public static Edge CreateLine(Guid nodeFrom, Guid nodeTo, bool construction = false) =>
        new Edge(EdgeType.Line, Guid.NewGuid(), nodeFrom, nodeTo, Guid.Empty, construction);

    /// <summary>
    /// Creates a new circle edge.
    /// </summary>
    /// <param name="nodeCentre">Node defining origin.</param>
    /// <param name="nodeRadius">Node defining radius and direction.</param>
    /// <param name="construction">True if this is a construction edge.</param>
    public static Edge CreateCircle(Guid nodeCentre, Guid nodeRadius, bool construction = false) =>
        new Edge(EdgeType.Circle, Guid.NewGuid(), nodeCentre, nodeRadius, Guid.Empty, construction);

    /// <summary>
    /// Creates a new arc edge.
    /// </summary>
    /// <param name="nodeFrom">Start node.</param>
    /// <param name="nodeTo">End node.</param>
    /// <param name="deviation">Node defining deviation from line in direction and proportion.</param>
    /// <param name="construction">True if this is a construction edge.</param>
    public static Edge CreateArc(Guid nodeFrom, Guid nodeTo, Guid deviation, bool construction = false) =>
        new Edge(EdgeType.Arc, Guid.NewGuid(), nodeFrom, nodeTo, deviation, construction);

    /// <summary>
    /// The id is passed in rather than generated here, so the With and Without construction copies
    /// keep the same identity.
    /// </summary>
    private Edge(
        EdgeType type, Guid id,
        Guid nodeA, Guid nodeB, Guid scalar, bool construction) {
        Id = id;
        Type = type;
        NodeA = nodeA;
        NodeB = nodeB;
        Scalar = scalar;
        Construction = construction;
    }

    #endregion
    #region Public fields
    /// <summary>
    /// For circles NodeA is the centre node and NodeB the radius node. For lines and arcs they are
    /// the end nodes.
    /// </summary>
    public readonly Guid NodeA;
    public readonly Guid NodeB;
    /// <summary>
    /// Scalar references the deviation node used only by arcs, and it is Guid.Empty for lines and
    /// circles.
    /// </summary>
    public readonly Guid Scalar;
    public readonly Guid Id;
    public readonly EdgeType Type;
    public readonly bool Construction;
    #endregion
    #region Public methods
    /// <summary>
    /// True if this is an unset edge.
    /// </summary>
    public bool IsUnset => Type == EdgeType.None || Id == Guid.Empty;

    /// <summary>
    /// Returns a flag indicating whether or not an edge is valid.
    /// </summary>
    public bool IsValid => Type switch {
        EdgeType.None => false,
        EdgeType.Line => NodeA != Guid.Empty && NodeB != Guid.Empty && Scalar == Guid.Empty
        && NodeA != NodeB,
        EdgeType.Circle => NodeA != Guid.Empty && NodeB != Guid.Empty && Scalar == Guid.Empty
        && NodeA != NodeB,
        EdgeType.Arc => NodeA != Guid.Empty && NodeB != Guid.Empty && Scalar != Guid.Empty
        && NodeA != NodeB,
        _ => false,
    };

    /// <summary>
    /// Assigns a new edge the state of this edge but with <see cref="Construction"/>
    /// as true.
    /// </summary>
    public Edge WithConstruction() =>
        new Edge(Type, Id, NodeA, NodeB, Scalar, construction: true);

    /// <summary>
    /// Assigns a new edge the state of this edge but with <see cref="Construction"/>
    /// as false.
    /// </summary>
    public Edge WithoutConstruction() =>
        new Edge(Type, Id, NodeA, NodeB, Scalar, construction: false);
    #endregion
}
