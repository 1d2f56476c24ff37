/*
 * Joins two curves smoothly at a shared end, with one residual: the signed angle between their
 * headings there, times reader.Scale. Create tries the four end pairings, start with start first,
 * and takes the first pair of ends whose x and y share sketch roots. It throws if no pair matches.
 * It then evaluates an unreversed join on the current sketch and sets Reversed when that angle
 * exceeds π/2, so the join keeps whichever alignment is nearer.
 */
using System;
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints;
internal sealed class Smooth : Constraint {
  public Smooth(Entity first, bool firstAtStart, Entity second, bool secondAtStart, bool reversed) {
    First = first;
    FirstAtStart = firstAtStart;
    Second = second;
    SecondAtStart = secondAtStart;
    Reversed = reversed;
    Entities = [first, second];
  }

  public static Smooth Create(Sketch sketch, Entity first, Entity second) {
    var firstEnds = Ends(first);
    var secondEnds = Ends(second);
    foreach (bool firstIsStart in new[] { true, false }) {
      foreach (bool secondIsStart in new[] { true, false }) {
        var firstPoint = firstIsStart ? firstEnds[0] : firstEnds[1];
        var secondPoint = secondIsStart ? secondEnds[0] : secondEnds[1];
        if (sketch.Root(firstPoint.X) != sketch.Root(secondPoint.X) || sketch.Root(firstPoint.Y) != sketch.Root(secondPoint.Y)) {
          continue;
        }
        // For example, if the headings point nearly opposite after the end flips, the angle is
        // near π, above π/2, so Reversed is set.
        double difference = new Smooth(first, firstIsStart, second, secondIsStart, false).Evaluate(new Reader(sketch))[0].Value / sketch.CharacteristicLength;
        return new Smooth(first, firstIsStart, second, secondIsStart, Math.Abs(difference) > Math.PI / 2.0);
      }
    }
    throw new InvalidOperationException("Smooth joins need two curves that share an end point.");
  }

  public Entity First { get; }

  public bool FirstAtStart { get; }

  public Entity Second { get; }

  public bool SecondAtStart { get; }

  public bool Reversed { get; }

  public override ImmutableArray<Entity> Entities { get; }

  public override int Count => 1;

  public override ImmutableArray<Dual> Evaluate(Reader reader) {
    var first = reader.Heading(First, FirstAtStart);
    // The first heading is negated when used at its start and the second when used at its end.
    // Each pairing of ends is thus brought to one convention, and Reversed then adds one more flip
    // of the second.
    if (FirstAtStart) {
      first = -first;
    }
    var second = reader.Heading(Second, SecondAtStart);
    if (!SecondAtStart) {
      second = -second;
    }
    if (Reversed) {
      second = -second;
    }
    // Atan2 of cross and dot gives the signed angle between the headings, so perpendicular
    // headings give π/2 times the scale and aligned ones give zero.
    return [reader.Scale * Dual.Atan2(DualVector.Cross(first, second), DualVector.Dot(first, second))];
  }

  private static Point[] Ends(Entity curve) => curve switch {
    Line line => [line.Start, line.End],
    Arc arc => [arc.Start, arc.End],
    Bend arc => [arc.Start, arc.End],
    _ => throw new InvalidOperationException("Smooth joins only work between lines, arcs and bends."),
  };
}
