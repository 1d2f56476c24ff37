/*
 * A route stores edge indices into a Graph, each flagged if it is travelled from B to A, plus the
 * end nodes Node0 and Node1. WalkNodes and WalkEdges replay the route against a graph and throw
 * when a one-way edge is flagged as reversed. FindAnyCycleContainingEdge searches the graph
 * depth-first for a closed route that begins with a given edge.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Graphs
{
  public sealed class Route
  {
    private readonly int[] _edges;
    private readonly bool[] _reverse;

    public Route(int node0, int node1, int[] edges, bool[] reverseDirection)
    {
      _edges = edges;
      _reverse = reverseDirection;
      // The reverse flags are indexed in parallel with the edges.
      Count = edges.Length;

      Node0 = node0;
      Node1 = node1;
    }

    public int Node0 { get; }
    public int Node1 { get; }
    public int Count { get; }

    public int EdgeAt(int index)
    {
      return _edges[index];
    }
    public int EdgeAt(int index, out bool reversed)
    {
      reversed = _reverse[index];
      return _edges[index];
    }

    public int FindEdge(int edgeIndex)
    {
      for (int i = 0; i < _edges.Length; i++)
      {
        if (_edges[i] == edgeIndex) return i;
      }
      return -1;
    }

    /// <summary>
    /// Yields each node as it is reached, skipping one equal to the node just yielded, so the
    /// shared end of consecutive edges appears once. For edges 1→2, 2→3, 3→1 the nodes are 1, 2, 3,
    /// 1.
    /// </summary>
    public IEnumerable<(Node Node, int Index)> WalkNodes(Graph graph)
    {
      int latest = -1;
      for (int i = 0; i < _edges.Length; i++)
      {
        var edge = graph.Edges[_edges[i]];
        int f = edge.A;
        int t = edge.B;
        if (_reverse[i])
        {
          if (!edge.Bidirectional)
            throw new InvalidOperationException("One-way edges may not be traversed in reverse. This path is not compatible with the given graph.");

          f = edge.B;
          t = edge.A;
        }

        if (f != latest)
        {
          yield return (graph.Nodes[f], f);
          latest = f;
        }

        if (t != latest)
        {
          yield return (graph.Nodes[t], t);
          latest = t;
        }
      }
    }
    public IEnumerable<(Edge Edge, int Index, bool Reversed)> WalkEdges(Graph graph)
    {
      for (int i = 0; i < _edges.Length; i++)
      {
        var edge = graph.Edges[_edges[i]];
        if (_reverse[i] && !edge.Bidirectional)
          throw new InvalidOperationException("One-way edges may not be traversed in reverse. This path is not compatible with the given graph.");

        yield return (edge, _edges[i], _reverse[i]);
      }
    }

    /// <summary>
    /// Tries the edge in its own direction first and tries B to A only for a bidirectional edge;
    /// null means neither direction closes a loop.
    /// </summary>
    public static Route FindAnyCycleContainingEdge(Graph graph, int edgeIndex)
    {
      var edge = graph.Edges[edgeIndex];
      var route = TryFindCycle(graph, edgeIndex, false);
      if (route is not null) return route;

      if (edge.Bidirectional)
        return TryFindCycle(graph, edgeIndex, true);

      return null;
    }
    private static Route TryFindCycle(Graph graph, int edgeIndex, bool reverse)
    {
      var visited = new HashSet<int>();
      var path = new Stack<(int, bool)>();
      path.Push((edgeIndex, reverse));

      var edge = graph.Edges[edgeIndex];
      // Travelling the edge arrives at node0; the search must then get from node0 back to node1,
      // where the edge began.
      int node0 = reverse ? edge.A : edge.B;
      int node1 = reverse ? edge.B : edge.A;

      if (TryFindCycle(graph, node0, node1, visited, path, edgeIndex))
      {
        int len = path.Count;
        var edges = new int[len];
        var reversed = new bool[len];
        // The stack top is the last edge found, so filling from the end restores travel order with
        // the starting edge first. For edges 0:(1→2), 1:(2→3), 2:(3→1) starting at edge 0, the
        // result is [0, 1, 2] from node 1 back to node 1.
        for (int i = edges.Length - 1; i >= 0; i--)
        {
          var (e, r) = path.Pop();
          edges[i] = e;
          reversed[i] = r;
        }
        return new Route(node1, node1, edges, reversed);
      }

      return null;
    }
    private static bool TryFindCycle(Graph graph, int currentNode, int targetNode, HashSet<int> visited, Stack<(int, bool)> path, int edgeIndex)
    {
      if (currentNode == targetNode) return true;
      // Each node is entered at most once per search, which stops the walk from circling other
      // loops forever.
      if (!visited.Add(currentNode)) return false;

      // Candidates are edges leaving this node plus edges usable both ways.
      var outgoing = graph.Edges.OutgoingEdges(currentNode).Chain(graph.Edges.BothWaysEdges(currentNode));
      foreach (int e in outgoing)
      {
        // The starting edge is excluded so the loop cannot be closed by going back over it.
        if (e == edgeIndex) continue;

        var edge = graph.Edges[e];
        int nextNode = -1;
        bool reversed;
        // Which end matches the current node decides the travel direction recorded for the edge.
        if (edge.A == currentNode)
        {
          nextNode = edge.B;
          reversed = false;
        }
        else if (edge.B == currentNode)
        {
          nextNode = edge.A;
          reversed = true;
        }
        else
        {
          throw new InvalidOperationException("Invalid state reached in TryFindCycle. Outgoing edge discrepancy.");
        }

        // Pushed before recursing and popped on failure, so the stack holds exactly the edges of
        // the current path.
        path.Push((e, reversed));
        if (TryFindCycle(graph, nextNode, targetNode, visited, path, edgeIndex)) return true;
        path.Pop();
      }
      return false;
    }
  }
}
