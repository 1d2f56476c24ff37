/*
 * Builds a node-edge graph from two lists of lines, merging endpoints closer than the document
 * tolerance into shared nodes. One-way lines become edges flagged as not two-way, and two-way
 * lines become edges flagged as two-way. Each edge points into a deduplicated table of the input
 * metadata. Lines connect only where their endpoints meet, because no intersections are computed.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;

using Grasshopper2.Components;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters.Standard;

namespace VectorComponents.Graphs
{
  /// <summary>
  /// Grasshopper component that converts a set of lines into a node-edge
  /// graph, where lines with coincident endpoints are merged and the
  /// endpoints become graph nodes.
  /// </summary>
  [GrasshopperIO.IoId("00000000-a901-4417-9716-4965bcec0f8d")]
  [Grasshopper2.Author("AlexS")]
  public sealed class GraphFromLines : Grasshopper2.Components.Component, IPinCushion
  {
    public GraphFromLines() : base(new Nomen("Graph From Lines", 
      "Create a node-edge graph from a collection of lines.", "Mesh", "Graph", 1, (Rank)21)) { }

    public GraphFromLines(GrasshopperIO.IReader reader) : base(reader) { }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
      }
    }

    protected override void AddInputs(InputAdder inputs)
    {
      // The defaults form a counter-clockwise one-way loop around a 4 by 4 square, split at y=2 on
      // both sides, and the two-way line crosses it there, giving 6 nodes and 7 edges.
      var owens = new Pear<Line>[]
      {
        Garden.Pear<Line>(new Line(new Point3d(0.0, 0.0, 0.0), new Point3d(4.0, 0.0, 0.0))),
        Garden.Pear<Line>(new Line(new Point3d(4.0, 0.0, 0.0), new Point3d(4.0, 2.0, 0.0))),
        Garden.Pear<Line>(new Line(new Point3d(4.0, 2.0, 0.0), new Point3d(4.0, 4.0, 0.0))),
        Garden.Pear<Line>(new Line(new Point3d(4.0, 4.0, 0.0), new Point3d(0.0, 4.0, 0.0))),
        Garden.Pear<Line>(new Line(new Point3d(0.0, 4.0, 0.0), new Point3d(0.0, 2.0, 0.0))),
        Garden.Pear<Line>(new Line(new Point3d(0.0, 2.0, 0.0), new Point3d(0.0, 0.0, 0.0))),
      };
      
      var twen = new Pear<Line>[]
      {
        Garden.Pear<Line>(new Line(new Point3d(0.0, 2.0, 0.0), new Point3d(4.0, 2.0, 0.0))),
      };

      inputs.AddLine("One-way Lines", "L1", "Lines which allow travel in their own direction only.", Access.Twig, Requirement.MayBeMissing).Set(owens);
      inputs.AddLine("Two-way Lines", "L2", "Lines which allow travel in both directions.", Access.Twig, Requirement.MayBeMissing).Set(twen);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGraph("Graph", "Gf", "Node-edge graph from connecting lines.");
    }
    
    protected override void Process(IDataAccess access)
    {
      access.GetTwig<Line>(0, out var owen);
      access.GetTwig<Line>(1, out var twen);
      access.GetTolerance(out double tol);

      var nodes = new List<Node>();
      var edgeX = new List<Edge>();
      var edgeMeta = new List<MetaData>();
      var tree = CommonTrees.Point3Tree();

      // Returns the node within tol of the point or appends a new one; the tree and the node list
      // grow together, so a tree index is a node index.
      int NodeIndex(in Point3d point)
      {
        var index = tree.NearestItem(point, 0.0, tol);
        if (index >= 0)
          return index;

        tree.Add(point);
        nodes.Add(new Node(point));

        return nodes.Count - 1;
      }

      // Returns -1 for missing or empty metadata. Otherwise it returns the index of an
      // Equals-matching entry, appending the entry if it is new, so metadata shared by many lines
      // is stored once. Each call scans every stored entry.
      int AddAttributes(in MetaData meta)
      {
        if (meta.IsNullOrEmpty())
          return -1;
        for (int i = 0; i < edgeMeta.Count; ++i)
          if (edgeMeta[i].Equals(meta))
            return i;
        edgeMeta.Add(meta);
        return edgeMeta.Count - 1;
      }

      if (owen != null)
      {
        foreach (var first in owen.NonNullPears)
        {
          var a = first.Item.From;
          var b = first.Item.To;

          // A line shorter than the tolerance would collapse onto one node, so it is skipped.
          if (a.DistanceTo(b) < tol)
            continue;

          var fromIndex = NodeIndex(a);
          var toIndex = NodeIndex(b);
          var oIndex = AddAttributes(first.Meta);

          // false marks the edge as one-way, from the line's start node to its end node.
          edgeX.Add(new Edge(fromIndex, toIndex, false, oIndex));

          // Lets a cancelled solution stop between lines.
          access.Solution.Token.ThrowIfCancellationRequested();
        }
      }

      if (twen != null)
      {
        foreach (var first in twen.NonNullPears)
        {
          var a = first.Item.From;
          var b = first.Item.To;

          if (a.DistanceTo(b) < tol)
            continue;

          var fromIndex = NodeIndex(a);
          var toIndex = NodeIndex(b);
          var oIndex = AddAttributes(first.Meta);

          // true marks the edge as traversable in both directions.
          edgeX.Add(new Edge(fromIndex, toIndex, true, oIndex));

          access.Solution.Token.ThrowIfCancellationRequested();
        }
      }

      // Unlike the nodes, the edges carry the metadata table that their oIndex values refer to.
      var graph = new Graph(new Nodes(nodes.ToArray(), null), new Edges(edgeX.ToArray(), edgeMeta.ToArray()));
      access.SetItem(0, graph);
    }
  }
}
