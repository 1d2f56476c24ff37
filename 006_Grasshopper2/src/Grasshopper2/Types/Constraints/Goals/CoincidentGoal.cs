/*
 * Keeps a node on one of several edges: each pass picks the edge whose curve lies closest to the
 * node and hands the node, that edge's end points and, for arcs, its scalar to a shape-specific
 * solver. Every adjusted value is then queued on the iteration as a proposal. RemoveReferents
 * rebuilds the goal after ids are deleted.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Types.Constraints;
using Grasshopper2.UI;

namespace Grasshopper2.Types.Constraints.Goals;

public sealed class CoincidentGoal : Goal
{
  readonly Guid _node;

  public CoincidentGoal(Guid node, params Edge[] edges) : base(
    new Nomen("Coincident", "A coincident constraint between a node and an edge."), EditorResources.CoincidentIcon, edges)
  {
    _node = node;
  }

  /// <summary>
  /// Returns null when the node or every edge is gone, the same instance when nothing was removed,
  /// and otherwise a new goal over the remaining edges.
  /// </summary>
  public override Goal? RemoveReferents(HashSet<Guid> map)
  {
    if (map.Contains(_node)) return null;

    var nedges = new List<Edge>();
    for (int i = 0; i < EdgeCount; i++)
    {
      if (!map.Contains(Edge(i).Id))
        nedges.Add(Edge(i));
    }

    if (nedges.Count == 0)
      return null;

    if (nedges.Count == EdgeCount)
      return this;

    return new CoincidentGoal(_node, nedges.ToArray());
  }
  public override bool Apply(IIteration iteration)
  {
    var ni = iteration.FindNode(_node, this);
    if (ni is null || ni.Index < 0) return false;
    var np = ni.Point;

    // The strict comparison keeps the first edge on ties; with no edges, or only NaN distances,
    // Qclosest stays infinite and the goal proposes nothing.
    Edge? closestCurve = null;
    double Qclosest = double.PositiveInfinity;
    for (int i = 0; i < EdgeCount; i++)
    {
      var edge = Edge(i);
      var pt = iteration.ParentSystem.EdgeCurve(edge).ClosestPoint(np);
      double Qpt = pt.DistanceTo(np);

      if (Qpt < Qclosest)
      {
        Qclosest = Qpt;
        closestCurve = edge;
      }
    }

    if (double.IsInfinity(Qclosest) || closestCurve!.Type == EdgeType.None)
      return false;

    switch (closestCurve.Type)
    {
      case EdgeType.Line:
        {
          // A missing end node records a failure message and the goal then proposes nothing.
          var ia = iteration.FindNode(closestCurve.NodeA, this);
          var ib = iteration.FindNode(closestCurve.NodeB, this);
          if (ia is null || ib is null) return false;
          var pa = ia.Point;
          var pb = ib.Point;

          // Each point's Fixed flag is passed along, and the last argument is true only when the
          // goal has a single edge.
          SolveLineCoincidence(ref np, ref pa, ref pb, ni.Fixed, ia.Fixed, ib.Fixed, EdgeCount == 1);

          // Fixed points are queued too, so they take part in the averaging like any other
          // proposal.
          iteration.SetNode(ni.Index, np);
          iteration.SetNode(ia.Index, pa);
          iteration.SetNode(ib.Index, pb);
          return true;
        }

      case EdgeType.Circle:
        {
          var ia = iteration.FindNode(closestCurve.NodeA, this);
          var ib = iteration.FindNode(closestCurve.NodeB, this);
          if (ia is null || ib is null) return false;
          var pa = ia.Point;
          var pb = ib.Point;

          SolveCircleCoincidence(ref np, ref pa, ref pb, ni.Fixed, ia.Fixed, ib.Fixed);

          iteration.SetNode(ni.Index, np);
          iteration.SetNode(ia.Index, pa);
          iteration.SetNode(ib.Index, pb);
          return true;
        }

      case EdgeType.Arc:
        {
          var ia = iteration.FindNode(closestCurve.NodeA, this);
          var ib = iteration.FindNode(closestCurve.NodeB, this);
          // The arc's scalar is passed by reference as well and written back as a scalar proposal.
          var is_ = iteration.FindScalar(closestCurve.Scalar, this);
          if (ia is null || ib is null || is_ is null) return false;
          var pa = ia.Point;
          var pb = ib.Point;
          var ps = is_.Value;

          SolveArcCoincidence(ref np, ref pa, ref pb, ref ps, ni.Fixed, ia.Fixed, ib.Fixed);

          iteration.SetNode(ni.Index, np);
          iteration.SetNode(ia.Index, pa);
          iteration.SetNode(ib.Index, pb);
          iteration.SetScalar(is_.Index, ps);
          return true;
        }

      default:
        return false;
    }
  }
}
