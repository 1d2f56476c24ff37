/*
 * Tells the host how to handle graphs of located nodes joined by edges. Equality and ordering come
 * from the graph itself. Measures are built from the node locations and the straight lines between
 * them: the bounding box, total length, closest and furthest points, and the export geometry.
 * Transform and Deform return new graphs instead of changing the given one.
 */
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI.Icon;
using static Grasshopper2.UI.Icon.StandardIcons;
using Rhino.Geometry;
using static Grasshopper2.Prose;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Types.Assistants;

/// <summary>
/// Defines the behaviour of <see cref="Graph"/>.
/// </summary>
public sealed class GraphTypeAssistant : TypeAssistant<Graph>
{
  /// <summary>
  /// Creates a new instance.
  /// </summary>
  public GraphTypeAssistant() : base("graph") { }

  /// <inheritdoc/>
  public override IIcon Icon { get; } = StandardIcons.Parameters.Graph;

  /// <inheritdoc/>
  public override bool Same(Graph? a, Graph? b)
  {
    if (ReferenceEquals(a, b)) return true;
    if (a is null || b is null) return false;
    return a.Equals(b);
  }

  /// <inheritdoc/>
  public override int Sort(Graph? a, Graph? b)
  {
    if (ReferenceEquals(a, b)) return 0;
    if (a is null) return -1;
    if (b is null) return +1;
    // A null graph sorts before any other graph.
    return a.CompareTo(b);
  }

  /// <inheritdoc/>
  public override Text Text(Graph instance)
  {
    // The box comes only from the node locations, so it gives the min and max corners that end the
    // summary text.
    var box = BoundingBox(instance);
    return Prose.Text.Create("graph nodes:", instance.Nodes.Count, " edges:", instance.Edges.Count,
      " min:", box.Min, " max:", box.Max);
  }

  /// <inheritdoc/>
  public override Graph Copy(Graph instance) =>
    //As graphs are immutable, no need to copy.
    instance;

  /// <inheritdoc/>
  public override void Draw(Pear<Graph> pear, DisplayBag bag) =>
    bag.AddGraph(pear);

  /// <inheritdoc/>
  public override string DescribePrimary(Pear<Graph> pear) => pear.Item.ToString();

  /// <inheritdoc/>
  public override BoundingBox BoundingBox(Graph instance) => instance.Nodes.Bounds;

  /// <inheritdoc/>
  public override BoundingBox TransformBox(Graph instance, Transform transformation) =>
    new(transformation.TransformList(instance.Nodes.ToPointArray()));

  /// <inheritdoc/>
  public override bool Length(Graph instance, out double length)
  {
    length = 0;

    // Total length is the sum of the straight edge lengths. A graph with no edges measures 0 and
    // still reports success.
    foreach (var (line, _) in instance.Edges.EdgeLines(instance.Nodes))
      length += line.Length;

    return true;
  }

  /// <inheritdoc/>
  public override bool ClosestPoint(Graph instance, Point3d locus, out Point3d site)
  {
    site = Point3d.Unset;

    // Squared distances are compared throughout, which keeps the same order without square roots.
    double lowest_dist = double.PositiveInfinity;

    // Nodes are tested first. Because the comparison below is strict, a node wins a tie against an
    // edge point.
    foreach (var node in instance.Nodes.ToPointArray())
    {
      double dist = node.DistanceToSquared(locus);
      if (dist < lowest_dist)
      {
        lowest_dist = dist;
        site = node;
      }
    }

    foreach (var (line, _) in instance.Edges.EdgeLines(instance.Nodes))
    {
      // The true argument limits the projection to the edge segment itself, not the infinite line.
      var line_site = line.ClosestPoint(locus, true);
      double dist = line_site.DistanceToSquared(locus);
      if (dist < lowest_dist)
      {
        lowest_dist = dist;
        site = line_site;
      }
    }

    // An empty graph leaves the site Unset, so the result is false.
    return site.IsValid;
  }

  /// <inheritdoc/>
  public override bool FurthestPoint(Graph instance, Point3d locus, out Point3d site)
  {
    // Only nodes are checked. The furthest point of any segment is one of its endpoints, and those
    // endpoints are nodes.
    site = FurthestOf(locus, instance.Nodes.ToPointArray());
    return site.IsValid;
  }

  /// <inheritdoc/>
  public override object Transform(Graph instance, Transform matrix)
  {
    return instance.Transform(matrix);
  }

  /// <inheritdoc/>
  public override object Deform(Graph instance, SpaceMorph morph)
  {
    return instance.Deform(morph);
  }

  /// <inheritdoc/>
  public override IEnumerable<GeometryBase> ToGeometry(Pear<Graph> pear)
  {
    var graph = pear.Item;

    // Nodes are exported as points first, then every edge as a line curve between the nodes that
    // edge.A and edge.B index.
    foreach (var node in graph.Nodes.Forwards)
    {
      var pt = new Point(node.Location);
      yield return pt;
    }

    foreach (var edge in graph.Edges.Forwards)
    {
      var a = graph.Nodes[edge.A].Location;
      var b = graph.Nodes[edge.B].Location;
      var ln = new LineCurve(a, b);
      yield return ln;
    }
  }
}
