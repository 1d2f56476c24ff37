/*
 * ParallelLines and Perpendicular accept only entities that Measure.IsDirected approves and throw
 * otherwise. Each gives one residual from the reader's directions of both entities. Parallel uses
 * their cross product and Perpendicular their dot product. Dividing by the product of the lengths
 * turns these into the sine or cosine of the angle between the directions, and the result is then
 * multiplied by reader.Scale.
 */
using System;
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints;
internal sealed class ParallelLines : Constraint {
  public ParallelLines(Entity first, Entity second) {
    if (!Measure.IsDirected(first) || !Measure.IsDirected(second)) {
      throw new ArgumentException("Parallel needs lines or guides.");
    }
    First = first;
    Second = second;
    Entities = [first, second];
  }

  public Entity First { get; }

  public Entity Second { get; }

  public override ImmutableArray<Entity> Entities { get; }

  public override int Count => 1;

  public override ImmutableArray<Dual> Evaluate(Reader reader) {
    var first = reader.Direction(First);
    var second = reader.Direction(Second);
    // Unit directions (1,0) and (0,1) give a cross product of 1, so the residual is reader.Scale
    // until the directions line up.
    return [reader.Scale * DualVector.Cross(first, second) / (first.Length * second.Length)];
  }
}

internal sealed class Perpendicular : Constraint {
  public Perpendicular(Entity first, Entity second) {
    if (!Measure.IsDirected(first) || !Measure.IsDirected(second)) {
      throw new ArgumentException("Perpendicular needs lines or guides.");
    }
    First = first;
    Second = second;
    Entities = [first, second];
  }

  public Entity First { get; }

  public Entity Second { get; }

  public override ImmutableArray<Entity> Entities { get; }

  public override int Count => 1;

  public override ImmutableArray<Dual> Evaluate(Reader reader) {
    var first = reader.Direction(First);
    var second = reader.Direction(Second);
    // Parallel directions such as (1,0) and (2,0) give a dot product of 2 over lengths 1 × 2, so
    // the residual is reader.Scale; it is zero only at right angles.
    return [reader.Scale * DualVector.Dot(first, second) / (first.Length * second.Length)];
  }
}
