namespace Grasshopper2.Doc
{
  /// <summary>
  /// Overall topology result from <see cref="ReferenceGraph.Topology"/>.
  /// </summary>
  public enum GraphTopology
  {
    /// <summary>
    /// No nodes in graph.
    /// </summary>
    Empty,

    /// <summary>
    /// Single node with no edges.
    /// </summary>
    Singleton,

    /// <summary>
    /// A single, non-branching line.
    /// </summary>
    Convex,

    /// <summary>
    /// One or more non-linear branches in a single, interconnected line.
    /// </summary>
    Concave,

    /// <summary>
    /// >= 2 convex and/or concave lines that do not interconnect.
    /// </summary>
    Disjoint
  }
}
