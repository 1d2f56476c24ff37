using System;

using System.Collections.Generic;

namespace Grasshopper2.Types.Graphs;

  

/// <summary>

/// Analyses edge circuits.

/// </summary>

public sealed class Cycles

{
  private readonly HashSet<int>             CircuitEdges;
  private readonly HashSet<int>             SpurEdges;
  private readonly Dictionary<int, int>     EdgeRouteMap;
  private readonly List<Route>              Routes;

  /// <summary>
  /// Spurs reachable from degree-1 nodes are found eagerly. Circuit edges are found lazily per
  /// query and cached.
  /// </summary>
  public Cycles(Graph graph)
  {
    Graph = graph ?? throw new ArgumentNullException(nameof(graph));

    CircuitEdges = new HashSet<int>();
    SpurEdges = new HashSet<int>();
    EdgeRouteMap = new Dictionary<int, int>();
    Routes = new List<Route>();
    DetectDanglingSpurEdges();
  }

  /// <summary>
  /// Walk all edges that expose a node with a single incident edge and mark the edge as a spur.
  /// </summary>
  private void DetectDanglingSpurEdges()
  {
    for (int ni = 0; ni < Graph.Nodes.Count; ni++)
    {
      // Only nodes with exactly one incident edge start a walk. Isolated nodes and branch nodes
      // are skipped.
      if (Graph.Edges.TotalCount(ni) != 1) continue;

      // This node exposed a singly connected edge.
      // Walk in from here until we reach either a split node or a previously explored edge.
      DetectDanglingSpurEdges(ni, -1);
    }
  }

  /// <summary>
  /// Walk down a singly connected chain of edges.
  /// </summary>
  /// <param name="nodeIndex">The node currently being visited.</param>
  /// <param name="oldEdgeIndex">The edge that was walked to get to this node.</param>
  private void DetectDanglingSpurEdges(int nodeIndex, int oldEdgeIndex)
  {
    // The walk stops at a branch node, which has two or more unexplored edges, or at a node with
    // no further edge. It marks each edge it crosses as a spur.
    for(;;)
    {
      // Identify edge(s) incident on this node. We already know there's at least one.
      int newEdgeIndex = -1;
      foreach (int ei in Graph.Edges.TotalEdges(nodeIndex))
      {
        // Skipping the arrival edge lets a degree-2 node pass the walk through.
        if (ei == oldEdgeIndex) continue;

        // Aha! At least two edges share this node. It is a branch point.
        if (newEdgeIndex >= 0) return;

        newEdgeIndex = ei;
      }

      // This node refers to no unexplored edges. It is a sink in the graph.
      if (newEdgeIndex < 0) return;

      // Retrieve the edge we're walking upon.
      SpurEdges.Add(newEdgeIndex);
      Edge newEdge = Graph.Edges[newEdgeIndex];

      // Walk to the node on the other end.
      if (newEdge.A == nodeIndex)
      {
        nodeIndex = newEdge.B;
        oldEdgeIndex = newEdgeIndex;
      }

      else
      {
        nodeIndex = newEdge.A;
        oldEdgeIndex = newEdgeIndex;
      }
    }
  }



  /// <summary>
  /// Gets the graph being analysed.
  /// </summary>
  public Graph Graph { get; }



  /// <summary>
  /// Tests if an edge is a dangling spur edge that cannot be part of any cycle.
  /// </summary>
  /// <param name="edge">Edge index to test.</param>
  /// <returns>True if the edge is a spur edge, false if it's a circuit edge.</returns>
  public bool IsSpurEdge(int edge)
  {
    // All caches are guarded by this one lock. FindNewCircuit takes it again, which is allowed
    // because Monitor locks are re-entrant.
    lock (CircuitEdges)
    {
      if (SpurEdges.Contains(edge)) return true;
      if (CircuitEdges.Contains(edge)) return false;

      // If we can't find a circuit for this edge, it must be a spur path.
      // If we can find a circuit that means the edge is part of a circuit.
      return !FindNewCircuit(edge);
    }
  }

  /// <summary>
  /// Tests if an edge is part of one or more circuits in the graph.
  /// </summary>
  /// <param name="edge">Edge index to test.</param>
  /// <returns>True if the edge is a circuit edge, false if it's a spur edge.</returns>
  public bool IsCircuitEdge(int edge)
  {
    lock (CircuitEdges)
    {
      if (SpurEdges.Contains(edge)) return false;
      if (CircuitEdges.Contains(edge)) return true;

      return FindNewCircuit(edge);
    }
  }

  [Obsolete("Use IsSpurEdge instead.")]
  public bool IsTreeEdge(int edge)
  {
    return IsSpurEdge(edge);
  }

  [Obsolete("Use IsCircuitEdge instead.")]
  public bool IsLoopEdge(int edge)
  {
    return IsCircuitEdge(edge);
  }

  /// <summary>
  /// Tries to find a new circuit that contains the specified edge.
  /// </summary>
  /// <param name="edge">Edge to analyze.</param>
  /// <returns>True if a circuit was found and the internal cache was updated, false if the edge currently isn't part of any circuits.</returns>
  private bool FindNewCircuit(int edge)
  {
    lock (CircuitEdges)
    {
      Route cycle = Route.FindAnyCycleContainingEdge(Graph, edge);
      if (cycle == null)
      {
        // Mark edge as determined spur. This is relatively rare since we already
        // checked all edges for spur nodes before looking for cycles.
        SpurEdges.Add(edge);
        return false;
      }

      // The route is appended before mapping, so ri is its index in Routes.
      int ri = Routes.Count;
      Routes.Add(cycle);

      for (int ci = 0; ci < cycle.Count; ci++)
      {
        int ei = cycle.EdgeAt(ci);
        // Only edges not yet in a circuit are mapped. Each edge therefore keeps the first route
        // found for it.
        if (CircuitEdges.Add(ei))
          EdgeRouteMap.Add(ei, ri);
      }

      return true;
    }
  }

  /// <summary>
  /// Searches for any cycle that contains a specific edge.
  /// </summary>
  /// <param name="edge">Edge index to return cycle of.</param>
  /// <returns>A graph route if cycles were found, or null if the edge is a spur edge.</returns>
  public Route FindCycleRoute(int edge)
  {
    // A true result guarantees EdgeRouteMap has the edge, because every circuit edge is added
    // together with its route index.
    if (IsCircuitEdge(edge))
      return Routes[EdgeRouteMap[edge]];

    return null;
  }

}
