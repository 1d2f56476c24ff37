/*
 * Drives a set of edges toward one common length, the mean of their current finite lengths,
 * delegating each edge's adjustment to LengthGoal.SolveEdgeLengthConstraint.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;

using Grasshopper2.UI;

namespace Grasshopper2.Types.Constraints.Goals;

public sealed class EqualLengthGoal : Goal
{
  public EqualLengthGoal(params Edge[] edges) : base(
    new Nomen("Equal Length", "An equal length constraint between edges."), 
    EditorResources.EqualLengthIcon, edges)
  {
  }


  /// <summary>
  /// An unchanged goal is returned as is; fewer than two surviving edges drop the goal.
  /// </summary>
  public override Goal? RemoveReferents(HashSet<Guid> map)
  {
    List<Edge> edges = new List<Edge>(EdgeCount);
    for (int i = 0; i < EdgeCount; i++)
    {
      if (!map.Contains(Edge(i).Id))
        edges.Add(Edge(i));
    }

    if (edges.Count == EdgeCount)
      return this;

    if (edges.Count < 2)
      return null;

    return new EqualLengthGoal(edges.ToArray());
  }
  public override bool Apply(IIteration iteration)
  {
    double avgLength = 0.0;
    double rangeMin = double.PositiveInfinity;
    double rangeMax = double.NegativeInfinity;
    int count = 0;

    var edges = new Edge[EdgeCount];
    for (int i = 0; i < EdgeCount; i++)
    {
      var edge = Edge(i);
      var length = iteration.ParentSystem.EdgeLength(edge);
      // A non-finite length marks the edge as missing; it is reported and left out of the mean.
      if (double.IsNaN(length) || double.IsInfinity(length))
      {
        iteration.SetFailure($"The edge '{edge.Id}' as referenced by goal '{Id}' is missing.");
        continue;
      }

      rangeMin = Math.Min(rangeMin, length);
      rangeMax = Math.Max(rangeMax, length);
      edges[count++] = edge;
      avgLength += length;
    }

    if (count < 2)
    {
      iteration.SetFailure($"The equi-length constraint '{Id}' requires at least two edges.");
      return false;
    }

    // Example: lengths 2, 4 and NaN give count 2 and a target of 3 for both valid edges.
    double newLength = avgLength / count;

    // If the length is already within sovlve tolerance, the goal is complete.
    if (Math.Abs(rangeMax - newLength) < 1e-12 && Math.Abs(rangeMin - newLength) < 1e-12)
      return true;

    // Trims the unused tail so only the valid edges are adjusted.
    Array.Resize(ref edges, count);
    bool ret = true;
    for (int i = 0; i < edges.Length; i++)
    {
      // The non-short-circuit &= still adjusts every edge after one fails.
      ret &= LengthGoal.SolveEdgeLengthConstraint(this, iteration, edges[i], newLength);
    }
    return ret;
  }
}
