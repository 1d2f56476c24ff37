using System;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Graphs;

/// <summary>
/// An immutable graph: located nodes connected by one-way or two-way edges, each with optional
/// attributes.
/// </summary>
[IoId("00000000-3b7e-4f1a-8c55-9e2d60a4b7c3")]
public sealed class Graph : IStorable, IEquatable<Graph>, IComparable<Graph>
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
