using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Types.Constraints.Consol;
using Point = Grasshopper2.Types.Constraints.Consol.Point;

namespace Grasshopper2.Types.Constraints
{
  /// <summary>A run of curves joined end to end, each with whether it runs reversed.</summary>
  internal sealed class SketchChain
  {
    /// <summary>
    /// Segments run in chain order; a reversed curve is walked from its end to its start.
    /// </summary>
    public SketchChain(
      (Entity Curve, bool Reversed) [] segments, bool closed)
    {
      Segments = segments;
      Closed = closed;
    }

    public (Entity Curve, bool Reversed) [] Segments { get; }
    public bool Closed { get; }
  }

  internal static class SketchChains
  {
    /// <summary>The chains through the curves that join end to end.  Every curve appears in exactly one,
    /// a single curve included, which is its own chain.

    public static SketchChain [] Join(
      Consol.Sketch sketch, IEnumerable<Entity> curves)
    {
      // Points have no run of their own and are dropped, and a curve passed twice is kept once so
      // it cannot join itself.
      var list = curves
        .Where (curve => curve is not Point)
        .Distinct ()
        .ToArray ();

      // Ends are gathered by the spot they lie at.  Where more than two ends meet, the walk stops
      // there rather than guess which way the chain goes on.

      var ends = new Dictionary<(int, int), List<(int Index, bool AtStart)>> ();
      // Only curves with two ends are indexed, so a spot holds two entries for every curve with
      // both ends there.
      for (int index = 0; index < list.Length; ++index)
        if (Ends (list [index], out var start, out var end))
        {
          Consider (start, index, true);
          Consider (end, index, false);
        }

      // Two ends whose coordinates share their roots are at one spot and so meet there.

      void Consider (Point point, int index, bool atStart)
      {
        var spot = Spot (sketch, point);
        if (! ends.TryGetValue (spot, out var at))
          ends [spot] = at = new ();
        at.Add ((index, atStart));
      }

      (int Index, bool AtStart)? Past (int index, bool atStart)
      {
        // The other end at the spot of this one, where exactly two ends meet.

        Ends (list [index], out var start, out var end);
        // A spot with one end is a loose end and one with three or more is a branch; both stop the
        // walk.
        var at = ends [Spot (sketch, atStart ? start : end)];
        if (at.Count != 2)
          return null;
        // Tuple equality picks the other entry, so a curve whose two ends meet finds its own other
        // end.
        return at [0] == (index, atStart) ? at [1] : at [0];
      }

      var visited = new bool [list.Length];
      var chains = new List<SketchChain> ();
      for (int index = 0; index < list.Length; ++index)
      {
        if (visited [index])
          continue;
        visited [index] = true;

        // A curve without ends, such as a circle, is a closed chain of its own.

        if (! Ends (list [index], out _, out _))
        {
          chains.Add (new (new [] {(list [index], false)}, true));
          continue;
        }

        // On from the end of the curve until there is no further or the chain comes back to its
        // start, which makes it closed, and then, when it is open, back from its start.

        var segments = new List<(Entity, bool)> {(list [index], false)};
        bool closed = false;

        var current = (index, false);
        // Walking forward, a curve entered at its start runs forward, so it is reversed when
        // entered at its end, and the walk goes on from its far end.
        while (Past (current.index, current.Item2) is var ahead && ahead is {} next)
        {
          // Coming back to the start of the first curve closes the chain.
          if (next.Index == index && next.AtStart)
          {
            closed = true;
            break;
          }
          // A curve already taken belongs to another chain, or is this chain's own start reached
          // from its end.
          if (visited [next.Index])
            break;
          visited [next.Index] = true;
          segments.Add ((list [next.Index], ! next.AtStart));
          current = (next.Index, ! next.AtStart);
        }

        // The backward walk leaves from the start of the first curve.
        current = (index, true);
        while (! closed && Past (current.index, current.Item2) is var behind && behind is {} prev)
        {
          if (visited [prev.Index])
            break;
          visited [prev.Index] = true;
          // Reaching a curve at its start means it ends there, so it runs reversed ahead of the
          // rest.
          segments.Insert (0, (list [prev.Index], prev.AtStart));
          current = (prev.Index, ! prev.AtStart);
        }

        // A closed chain is turned to run counter-clockwise, each of its curves then running the
        // other way.

        if (closed && SignedArea (sketch, segments) < 0)
        {
          // Reversing the order alone would join ends wrongly, so each curve's direction flips as
          // well.
          segments.Reverse ();
          for (int i = 0; i < segments.Count; ++i)
            segments [i] = (segments [i].Item1, ! segments [i].Item2);
        }

        chains.Add (new (segments.ToArray (), closed));
      }
      return chains.ToArray ();
    }

    /// <summary>The spot a point is at, by the roots of its coordinates.

    public static (int, int) Spot (Consol.Sketch sketch, Point point) =>
      (sketch.Root (point.X), sketch.Root (point.Y));

    /// <summary>Where a curve begins and where it ends.

    static bool Ends (Entity curve, out Point start, out Point end) =>
      SketchShapes.Ends (curve, out start, out end);

    /// <summary>The signed area of the chain, positive counter-clockwise, honouring which way
    /// round each of its curves runs.

    static double SignedArea (Consol.Sketch sketch, List<(Entity, bool)> segments)
    {
      // Shoelace sum over the sampled points of every curve in running order; a unit square taken
      // counter-clockwise gives 2, halved to an area of 1.
      double area = 0;
      foreach (var (curve, reversed) in segments)
      {
        var points = SketchShapes.Shape (sketch, curve).ToArray ();
        if (reversed)
          Array.Reverse (points);
        for (int i = 1; i < points.Length; ++i)
          area += points [i-1].X * points [i].Y - points [i].X * points [i-1].Y;
      }
      return area / 2;
    }
  }
}
