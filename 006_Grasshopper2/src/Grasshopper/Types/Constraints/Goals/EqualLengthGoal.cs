/*
 * Keeps a set of edges at equal length by pulling each toward the mean of their current lengths.
 * RemoveReferents drops edges whose ids are in the removal set. Apply measures the edges through
 * the iteration's parent system and hands each measured edge to
 * LengthGoal.SolveEdgeLengthConstraint with the mean as its target.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper.Types.Constraints.Goals
{
  public sealed class EqualLengthGoal : Goal
  {
    public EqualLengthGoal(params Edge[] edges) : base(
      new UI.Nomen(
        name: "Equal Length",
        description: "An equal length constraint between edges."),
      EditorResources.EqualLengthIcon,
      edges
    )
    { }

    public override Goal RemoveReferents(HashSet<Guid> map)
    {
      var readover = new List <Edge>(EdgeCount);
      for (int i = 0; i < EdgeCount; i++)
        if (!map.Contains(this.Edge(i).Id))
          readover.Add(this.Edge(i));

      // Nothing was removed, so the existing goal is kept.
      if (readover.Count == EdgeCount)
        return this;
      // Fewer than two edges leave nothing to equalize, so null discards the goal.
      if (readover.Count < 2)
        return null;

      return new EqualLengthGoal(readover.ToArray());
    }

    public override bool Apply(IIteration iteration)
    {
      double total_lentgh = 0.0;
      double lenMax = double.NegativeInfinity;
      double lenMin = double.PositiveInfinity;
      int validEdgeCount = 0;
      var edges = new Edge[EdgeCount];

      for (int i = 0; i < EdgeCount; i++)
      {
        var edge = this.Edge(i);
        var len = iteration.ParentSystem.EdgeLength(edge);

        // A NaN or infinite length is reported and left out of the mean.
        if (double.IsNaN(len) || double.IsInfinity(len))
        {
          iteration.SetFailure($"The edge '{edge.Id}' as referenced by goal '{this.Id}' is missing.");
          continue;
        }

        lenMin = Math.Min(lenMin, len);
        lenMax = Math.Max(lenMax, len);
        edges[validEdgeCount] = edge;
        total_lentgh += len;
        validEdgeCount++;
      }

      if (validEdgeCount < 2)
      {
        iteration.SetFailure($"The equi-length constraint '{this.Id}' requires at least two edges.");
        return false;
      }

      double mean_length = total_lentgh / validEdgeCount;
      // Example: lengths 2, 2, 2 give mean 2, so nothing is solved.
      if (Math.Abs(lenMax - mean_length) < 1e-12 &&
          Math.Abs(lenMin - mean_length) < 1e-12)
        return true;

      Array.Resize(ref edges, validEdgeCount);
      var ok = true;
      for (int i = 0; i < edges.Length; i++)
        ok &= LengthGoal.SolveEdgeLengthConstraint(this, iteration, edges[i], mean_length);

      return ok;
    }
  }
}
