using System;



namespace Grasshopper2.Types.Graphs;

  

/// <summary>

/// Represents an edge between two node indices.

/// </summary>

public readonly struct Edge : IEquatable<Edge>

{

  private readonly int _a, _b;



  /// <summary>
  /// Constructs a new, bi-directional edge.
  /// </summary>
  /// <param name="a">Index of node A.</param>
  /// <param name="b">Index of node B.</param>
  public Edge(int a, int b)
    : this(a, b, true, -1)
  { }

  /// <summary>
  /// Constructs a new edge with the option to make it bi-directional.
  /// </summary>
  /// <param name="a">Index of node A.</param>
  /// <param name="b">Index of node B.</param>
  /// <param name="bidirectional">Controls whether the edge can be traversed in two ways.</param>
  public Edge(int a, int b, bool bidirectional, int attributes)
  {
    // Self-loops and negative indices are rejected. Negative values are reserved to mark direction
    // internally.
    if (a == b) throw new ArgumentException("Edge indices may not be identical.");
    if (a < 0 || b < 0) throw new ArgumentException("Edge indices may not be negative.");

    // Direction is encoded by negating both stored indices. A and B undo this with Math.Abs.
    _a = bidirectional ? a : -a;
    _b = bidirectional ? b : -b;

    // Any attribute value below -1 is clamped to -1. The two-argument constructor uses -1.
    Attributes = Math.Max(-1, attributes);
  }



  /// <summary>
  /// Gets the index of node A.
  /// </summary>
  public int A => Math.Abs(_a);

  /// <summary>
  /// Gets the index of node B.
  /// </summary>
  public int B => Math.Abs(_b);

  public int Attributes { get; }

  // Both _a and _b can only be negative if both are negative to start with.
  public bool Bidirectional => _a >= 0 && _b >= 0;



  public Edge WithAttributes(int attributes)
  {
    return new Edge(A, B, Bidirectional, attributes);
  }

  /// <summary>
  /// Creates a copy of the edge, as if it was traversed from B to A.
  /// </summary>
  /// <returns>A new edge, where A and B are swapped.</returns>
  public Edge Reverse()
  {
    // Swapping keeps the direction flag, so a one-way edge reversed becomes one-way from B to A.
    return new Edge(B, A, Bidirectional, Attributes);
  }

  /// <summary>
  /// Creates a copy of the edge, that can only be traversed from A to B.
  /// </summary>
  /// <returns>A new <see cref="Edge"/>, with the <see cref="Bidirectional"/> property set to false.</returns>
  public Edge MakeUnidirectional()
  {
    if (!Bidirectional) return this;
    return new Edge(A, B, false, Attributes);
  }

  /// <summary>
  /// Creates a copy of the edge that can be walked freely in both directions.
  /// </summary>
  /// <returns>A new <see cref="Edge"/>, with the <see cref="Bidirectional"/> property set to true.</returns>
  public Edge MakeBidirectional()
  {
    if (Bidirectional) return this;
    return new Edge(A, B, true, Attributes);
  }



  public override bool Equals(object obj)
  {
    if(obj is Edge edge)
      return Equals(edge);

    return false;
  }

  /// <summary>
  /// The raw signed fields are compared, so equality takes direction and node order into account.
  /// Attributes are ignored.
  /// </summary>
  public bool Equals(Edge other)
  {
    return _a == other._a && _b == other._b;
  }

  public override int GetHashCode()
  {
    // Absolute indices are used, so edges differing only in direction share a hash, which stays
    // consistent with Equals. Because of precedence this is (17*A) ^ (-29*B), so swapping A and B
    // usually changes the value.
    return 17 * A.GetHashCode() ^ -29 * B.GetHashCode();
  }

}
