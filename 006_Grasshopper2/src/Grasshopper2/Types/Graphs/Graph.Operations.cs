using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Rhino.Geometry;

namespace Grasshopper2.Types.Graphs;

public sealed partial class Graph
{
  private Cycles _cycles;

  /// <summary>
  /// The circuit and spur analysis of this graph, made once.
  /// </summary>
  public Cycles Cycles => _cycles ??= new Cycles(this);

  /// <summary>
  /// The summed length of all edges.
  /// </summary>
  public double Length
  {
    get
    {
      double length = 0.0;
      for (int i = 0; i < Edges.Count; i++)
        length += Nodes[Edges[i].A].Location.DistanceTo(Nodes[Edges[i].B].Location);
      return length;
    }
  }

  #region creation
  /// <summary>
  /// The graph of the mesh's topology, with meta data for interior edges, creased (unwelded)
  /// edges and naked edges; missing or empty meta data leaves those edges without.
  /// </summary>
  public static Graph CreateFromMesh(Mesh mesh, MetaData interior, MetaData creased, MetaData naked)
  {
    var graph = CreateFromMesh(mesh);
    var table = new MetaDataList();
    int interiorIndex = table.Add(interior);
    int creasedIndex = table.Add(creased);
    int nakedIndex = table.Add(naked);

    var topology = mesh.TopologyEdges;
    var edges = new Edge[graph.Edges.Count];
    for (int i = 0; i < edges.Length; i++)
    {
      int attribute = topology.GetConnectedFaces(i).Length < 2 ? nakedIndex
                    : topology.IsEdgeUnwelded(i) ? creasedIndex
                    : interiorIndex;
      edges[i] = graph.Edges[i].WithAttributes(attribute);
    }
    return new Graph(graph.Nodes, new Edges(edges, table.ToArray()));
  }

  /// <summary>
  /// A node at every point (nulls skipped, no points for a missing twig), with a two-way edge
  /// between every pair of nodes.
  /// </summary>
  public static Graph CreateComplete(Twig<Point3d> points)
  {
    var nodes = points?.NonNullItems.ToArray() ?? Array.Empty<Point3d>();
    var edges = new List<(int, int)>();
    for (int i = 0; i < nodes.Length; i++)
      for (int j = i + 1; j < nodes.Length; j++)
        edges.Add((i, j));
    return Create(nodes, edges);
  }

  /// <summary>
  /// The minimum spanning tree of the points (Prim): the shortest set of two-way edges that
  /// connects every node. Nulls are skipped; a missing twig gives an empty graph.
  /// </summary>
  public static Graph CreateFromSpanningTree(Twig<Point3d> points)
  {
    var nodes = points?.NonNullItems.ToArray() ?? Array.Empty<Point3d>();
    var edges = new List<(int, int)>();
    if (nodes.Length == 0) return Create(nodes, edges);

    var inTree = new bool[nodes.Length];
    var distance = Enumerable.Repeat(double.PositiveInfinity, nodes.Length).ToArray();
    var parent = Enumerable.Repeat(-1, nodes.Length).ToArray();
    distance[0] = 0.0;
    for (int step = 0; step < nodes.Length; step++)
    {
      int next = -1;
      for (int i = 0; i < nodes.Length; i++)
        if (!inTree[i] && (next < 0 || distance[i] < distance[next]))
          next = i;
      inTree[next] = true;
      if (parent[next] >= 0) edges.Add((parent[next], next));
      for (int i = 0; i < nodes.Length; i++)
      {
        if (inTree[i]) continue;
        double d = nodes[next].DistanceTo(nodes[i]);
        if (d < distance[i])
        {
          distance[i] = d;
          parent[i] = next;
        }
      }
    }
    return Create(nodes, edges);
  }
  #endregion

  #region modification
  /// <summary>
  /// The graph without node attributes.
  /// </summary>
  public Graph WithoutNodeAttributes() => new Graph(Nodes.WithoutAttributes(), Edges);

  /// <summary>
  /// The graph without edge attributes.
  /// </summary>
  public Graph WithoutEdgeAttributes() => new Graph(Nodes, Edges.WithoutAttributes());

  /// <summary>
  /// The graph without the edges marked true; nodes keep their order. A null mask removes nothing.
  /// </summary>
  public Graph RemoveEdges(bool[] remove)
  {
    if (remove is null) return this;
    var edges = new List<Edge>();
    for (int i = 0; i < Edges.Count; i++)
      if (i >= remove.Length || !remove[i])
        edges.Add(Edges[i]);
    return new Graph(Nodes, new Edges(edges.ToArray(), Edges.ToAttributeArray()));
  }

  /// <summary>
  /// The graph without the nodes marked true and without the edges that touch them; the other
  /// nodes keep their order and the edges are renumbered. A null mask removes nothing.
  /// </summary>
  public Graph RemoveNodes(bool[] remove)
  {
    if (remove is null) return this;
    var map = new int[Nodes.Count];
    var nodes = new List<Node>();
    var attributes = new List<MetaData>();
    for (int i = 0; i < Nodes.Count; i++)
    {
      if (i < remove.Length && remove[i])
      {
        map[i] = -1;
        continue;
      }
      map[i] = nodes.Count;
      var node = Nodes[i];
      var data = Nodes.Attributes(node.Attributes);
      if (data.IsNullOrEmpty())
        nodes.Add(node.WithAttributes(-1));
      else
      {
        nodes.Add(node.WithAttributes(attributes.Count));
        attributes.Add(data);
      }
    }

    var edges = new List<Edge>();
    for (int i = 0; i < Edges.Count; i++)
    {
      var edge = Edges[i];
      int a = map[edge.A], b = map[edge.B];
      if (a < 0 || b < 0) continue;
      edges.Add(new Edge(a, b, edge.Bidirectional, edge.Attributes));
    }
    return new Graph(new Nodes(nodes.ToArray(), attributes.ToArray()), new Edges(edges.ToArray(), Edges.ToAttributeArray()));
  }

  /// <summary>
  /// The connected parts of the graph, each as a graph of its own, in the order of their lowest
  /// node index.
  /// </summary>
  public Graph[] DisconnectedSubgraphs
  {
    get
    {
      var part = Enumerable.Repeat(-1, Nodes.Count).ToArray();
      int parts = 0;
      for (int start = 0; start < part.Length; start++)
      {
        if (part[start] >= 0) continue;
        var stack = new Stack<int>();
        stack.Push(start);
        part[start] = parts;
        while (stack.Count > 0)
        {
          int node = stack.Pop();
          foreach (int e in Edges.TotalEdges(node))
          {
            int other = Edges[e].A == node ? Edges[e].B : Edges[e].A;
            if (part[other] >= 0) continue;
            part[other] = parts;
            stack.Push(other);
          }
        }
        parts++;
      }

      var result = new Graph[parts];
      for (int p = 0; p < parts; p++)
        result[p] = RemoveNodes(part.Select(q => q != p).ToArray());
      return result;
    }
  }
  #endregion

  #region routes
  /// <summary>
  /// The cost of the cheapest route from the start node to every node (Dijkstra), or positive
  /// infinity where no route exists. Edges cost their edge cost forwards and, if two-way, their
  /// reverse cost (the edge cost when none is given) backwards; a non-finite or negative cost makes
  /// an edge impassable. Node costs, if given, are paid on entering a node.
  /// </summary>
  public double[] FindCheapestCosts(int start, double[] edgeCosts, double[] reverseCosts, double[] nodeCosts)
  {
    Dijkstra(start, edgeCosts, reverseCosts, nodeCosts, out double[] cost, out _, out _);
    return cost;
  }

  /// <summary>
  /// The cheapest route from the start node to the end node, or null if the end cannot be reached;
  /// costs as in <see cref="FindCheapestCosts"/>.
  /// </summary>
  public Route FindCheapestRoute(int start, int end, double[] edgeCosts, double[] reverseCosts, double[] nodeCosts, out double cost)
  {
    cost = double.PositiveInfinity;
    if (end < 0 || end >= Nodes.Count) return null;
    Dijkstra(start, edgeCosts, reverseCosts, nodeCosts, out double[] costs, out int[] viaEdge, out bool[] viaReversed);
    cost = costs[end];
    if (double.IsPositiveInfinity(cost)) return null;

    var edges = new List<int>();
    var reversed = new List<bool>();
    for (int node = end; node != start;)
    {
      int e = viaEdge[node];
      edges.Add(e);
      reversed.Add(viaReversed[node]);
      node = viaReversed[node] ? Edges[e].B : Edges[e].A;
    }
    edges.Reverse();
    reversed.Reverse();
    return new Route(start, end, edges.ToArray(), reversed.ToArray());
  }

  private void Dijkstra(int start, double[] edgeCosts, double[] reverseCosts, double[] nodeCosts,
                        out double[] cost, out int[] viaEdge, out bool[] viaReversed)
  {
    int n = Nodes.Count;
    cost = Enumerable.Repeat(double.PositiveInfinity, n).ToArray();
    viaEdge = Enumerable.Repeat(-1, n).ToArray();
    viaReversed = new bool[n];
    if (start < 0 || start >= n) return;

    static bool Passable(double c) => !double.IsNaN(c) && !double.IsInfinity(c) && c >= 0.0;

    var done = new bool[n];
    var queue = new PriorityQueue<int, double>();
    cost[start] = 0.0;
    queue.Enqueue(start, 0.0);
    while (queue.TryDequeue(out int node, out double c))
    {
      if (done[node]) continue;
      done[node] = true;
      foreach (int e in Edges.TotalEdges(node).Distinct())
      {
        var edge = Edges[e];
        int other;
        bool reverse;
        double step;
        if (edge.A == node)
        {
          other = edge.B;
          reverse = false;
          step = edgeCosts is null ? 1.0 : edgeCosts[e];
        }
        else if (edge.Bidirectional)
        {
          other = edge.A;
          reverse = true;
          step = reverseCosts is null ? (edgeCosts is null ? 1.0 : edgeCosts[e]) : reverseCosts[e];
        }
        else continue;

        if (!Passable(step)) continue;
        double total = c + step + (nodeCosts is null ? 0.0 : nodeCosts[other]);
        if (double.IsNaN(total) || !(total < cost[other])) continue;
        cost[other] = total;
        viaEdge[other] = e;
        viaReversed[other] = reverse;
        queue.Enqueue(other, total);
      }
    }
  }
  #endregion
}
