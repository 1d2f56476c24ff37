/*
 * Merges every non-null input graph into one, fusing a node into an already collected node when it
 * lies within the absolute tolerance. Collected points go into a list and a point tree that grow
 * in step, so a tree item index is also a list index. Each graph's local node indices are remapped
 * through a dictionary before its edges are copied with the new endpoints. Attributes gathered on
 * a fused node are reduced to their common data. Edge attributes are kept per edge, and both kinds
 * are stored in fresh metadata lists.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using GrasshopperIO;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace VectorComponents.Graphs
{
  [IoId("00000000-d55d-4b14-b2ac-c90032521d20")]
  [Author("ObleDor")]
  public sealed class JoinGraphs : Component, IPinCushion
  {
    public JoinGraphs() : base(new Nomen("Join Graphs", "Join multiple graphs into one and combine their nodes if within tolerance.", "Mesh", "Graph", 200))
    { }

    public JoinGraphs(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGraph("Graphs", "Gf", "Graphs to join.", Access.Twig);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGraph("Graph", "Gf", "Joined graph.");
    }

    public IEnumerable<Guid> SupportedPins { get { yield return AbsoluteTolerancePin.Id; } }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<Graph> graphs);
      access.GetTolerance(out double tol);

      var pts = new List<(Point3d, MetaData[])>();
      var edges = new List<(Edge, MetaData)>();
      var ptTree = CommonTrees.Point3Tree();

      foreach (var graph in graphs.NonNullItems)
      {
        var newNodeIndexes = new Dictionary<int, int>();
        for (int i = 0; i < graph.Nodes.Count; i++)
        {
          var node = graph.Nodes[i];
          var pt = node.Location;
          var attr = graph.Nodes.Attributes(node.Attributes);
          // A tolerance at or below 1e-32 switches merging off, so every node is appended as a new
          // one, even when nodes coincide.
          if (tol > 1e-32)
          {
            // Nodes of the same graph can fuse as well, because the tree already holds this
            // graph's earlier nodes.
            var id = ptTree.NearestItem(pt, 0, tol);
            if (id >= 0)
            {
              if (!attr.IsNullOrEmpty())
                pts[id] = (pts[id].Item1, pts[id].Item2.Append(attr));
              // The merged node keeps the location of the first node collected at that spot, and
              // only its attribute set grows.
              newNodeIndexes.Add(i, id);
              continue;
            }
          }
          // The tree add and the list add must stay paired, or tree indices would stop matching
          // positions in pts.
          ptTree.Add(pt);
          newNodeIndexes.Add(i, pts.Count);
          pts.Add((pt, !attr.IsNullOrEmpty() ? new[] { attr } : Array.Empty<MetaData>()));
        }

        for (int i = 0; i < graph.Edges.Count; i++)
        {
          var edge = graph.Edges[i];
          var a = newNodeIndexes[edge.A];
          var b = newNodeIndexes[edge.B];
          var attr = graph.Edges.Attributes(edge.Attributes);

          // The attribute index is reset to -1 because the old index points into the source
          // graph's metadata; a new index is assigned below.
          edges.Add((new Edge(a, b, edge.Bidirectional, -1), attr));
        }
      }

      var newNodes = new Node[pts.Count];
      var metaList = new MetaDataList();
      for (int i = 0; i < pts.Count; i++)
      {
        if (pts[i].Item2.IsNullOrEmpty())
          newNodes[i] = new Node(pts[i].Item1);
        else
        {
          // Attributes from several source nodes that collapsed into one node are reduced to the
          // data they share.
          var md = MetaData.FindCommonData(pts[i].Item2);
          var mdIndex = metaList.Add(md);
          newNodes[i] = new Node(pts[i].Item1, mdIndex);
        }
      }

      var newEdges = new Edge[edges.Count];
      var edgeMeta = new MetaDataList();
      for (int i = 0; i < edges.Count; i++)
      {
        if (!edges[i].Item2.IsNullOrEmpty())
        {
          var mdIndex = edgeMeta.Add(edges[i].Item2);
          newEdges[i] = edges[i].Item1.WithAttributes(mdIndex);
        }
        else newEdges[i] = edges[i].Item1;
      }

      access.SetItem(0, new Graph(new Nodes(newNodes, metaList.ToArray()), new Edges(newEdges, edgeMeta.ToArray())));
    }
  }
}
