using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Data.Meta;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Graphs;

/// <summary>
/// An immutable graph: located nodes connected by one-way or two-way edges, each with optional
/// attributes.
/// </summary>
[IoId("00000000-3b7e-4f1a-8c55-9e2d60a4b7c3")]
public sealed partial class Graph : IStorable, IEquatable<Graph>, IComparable<Graph>
{
  public Graph(Nodes nodes, Edges edges)
  {
    Nodes = nodes ?? throw new ArgumentNullException(nameof(nodes));
    Edges = edges ?? throw new ArgumentNullException(nameof(edges));
  }

  public Graph(IReader reader)
  {
    Nodes = reader.Storable<Nodes>("Nodes");
    Edges = reader.Storable<Edges>("Edges");
  }

  public void Store(IWriter writer)
  {
    writer.Storable("Nodes", Nodes);
    writer.Storable("Edges", Edges);
  }

  public Nodes Nodes { get; }
  public Edges Edges { get; }

  /// <summary>
  /// The graph of the mesh's topology: a node at every topology vertex and a two-way edge along
  /// every topology edge.
  /// </summary>
  public static Graph CreateFromMesh(Mesh mesh)
  {
    if (mesh is null) throw new ArgumentNullException(nameof(mesh));

    var vertices = mesh.TopologyVertices;
    var nodes = new Node[vertices.Count];
    for (int i = 0; i < nodes.Length; i++)
      nodes[i] = new Node(new Point3d(vertices[i]));

    var topology = mesh.TopologyEdges;
    var edges = new Edge[topology.Count];
    for (int i = 0; i < edges.Length; i++)
    {
      var pair = topology.GetTopologyVertices(i);
      edges[i] = new Edge(pair.I, pair.J);
    }

    return new Graph(new Nodes(nodes, null), new Edges(edges, null));
  }

  /// <summary>
  /// A graph of located nodes joined by two-way edges given as pairs of node indices.
  /// </summary>
  public static Graph Create(IEnumerable<Point3d> points, IEnumerable<(int, int)> edges)
  {
    var nodes = points.Select(p => new Node(p)).ToArray();
    var links = edges.Select(e => new Edge(e.Item1, e.Item2)).ToArray();
    return new Graph(new Nodes(nodes, null), new Edges(links, null));
  }

  /// <summary>
  /// A grid graph of rows by columns: each node is joined to its next neighbour in its row and in its
  /// column; a wrapped direction also joins the last node back to the first. Node i is at row
  /// i / columns, column i % columns. Attribute functions may be null.
  /// </summary>
  public static Graph CreateOrthogonal(int rows, int columns, bool wrapColumns, bool wrapRows,
    Func<(int Row, int Column), Point3d> location,
    Func<(int Row, int Column), MetaData> nodeAttributes,
    Func<(int Row, int Column), (int Row, int Column), MetaData> edgeAttributes)
  {
    var nodes = new List<Node>();
    var nodeMeta = new List<MetaData>();
    for (int r = 0; r < rows; r++)
      for (int c = 0; c < columns; c++)
      {
        var meta = nodeAttributes?.Invoke((r, c));
        int index = -1;
        if (!meta.IsNullOrEmpty())
        {
          index = nodeMeta.Count;
          nodeMeta.Add(meta);
        }
        nodes.Add(new Node(location((r, c)), index));
      }

    var edges = new List<Edge>();
    var edgeMeta = new List<MetaData>();
    void Link((int Row, int Column) a, (int Row, int Column) b)
    {
      var meta = edgeAttributes?.Invoke(a, b);
      int index = -1;
      if (!meta.IsNullOrEmpty())
      {
        index = edgeMeta.Count;
        edgeMeta.Add(meta);
      }
      edges.Add(new Edge(a.Row * columns + a.Column, b.Row * columns + b.Column, true, index));
    }

    for (int r = 0; r < rows; r++)
      for (int c = 0; c < columns; c++)
      {
        if (c + 1 < columns) Link((r, c), (r, c + 1));
        else if (wrapColumns && columns > 2) Link((r, c), (r, 0));
        if (r + 1 < rows) Link((r, c), (r + 1, c));
        else if (wrapRows && rows > 2) Link((r, c), (0, c));
      }

    return new Graph(new Nodes(nodes.ToArray(), nodeMeta.ToArray()), new Edges(edges.ToArray(), edgeMeta.ToArray()));
  }

  /// <summary>
  /// One graph holding the nodes and edges of all the graphs (null graphs are skipped); edges keep
  /// pointing at the nodes of their own graph.
  /// </summary>
  public static Graph Merge(params Graph[] graphs)
  {
    Nodes nodes = new Nodes(null, null);
    var edges = new List<Edge>();
    var edgeMeta = new List<MetaData>();
    foreach (var graph in graphs)
    {
      if (graph is null) continue;
      int shift = nodes.Count, attrShift = edgeMeta.Count;
      foreach (var e in graph.Edges._edges)
        edges.Add(new Edge(e.A + shift, e.B + shift, e.Bidirectional, e.Attributes < 0 ? -1 : e.Attributes + attrShift));
      edgeMeta.AddRange(graph.Edges._attrs);
      nodes = Nodes.Merge(nodes, graph.Nodes);
    }
    return new Graph(nodes, new Edges(edges.ToArray(), edgeMeta.ToArray()));
  }

  /// <summary>
  /// The graph with its nodes moved; edges and attributes are kept.
  /// </summary>
  public Graph Transform(Transform transform) => new Graph(Nodes.Transform(transform), Edges);
  public Graph Deform(SpaceMorph morph) => new Graph(Nodes.Deform(morph), Edges);

  public bool Equals(Graph other) => other is not null && Nodes.Equals(other.Nodes) && Edges.Equals(other.Edges);
  public override bool Equals(object obj) => obj is Graph other && Equals(other);
  public override int GetHashCode() => Nodes.GetHashCode() ^ (31 * Edges.GetHashCode());

  /// <summary>
  /// Graphs sort by node count, then by edge count.
  /// </summary>
  public int CompareTo(Graph other)
  {
    if (other is null) return 1;
    int c = Nodes.Count.CompareTo(other.Nodes.Count);
    return c != 0 ? c : Edges.Count.CompareTo(other.Edges.Count);
  }

  public override string ToString() => $"Graph ({Nodes.Count} nodes, {Edges.Count} edges)";
}
