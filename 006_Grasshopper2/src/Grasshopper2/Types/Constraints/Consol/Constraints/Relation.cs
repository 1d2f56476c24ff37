/*
 * Relates two measures so that the first equals scale times the second plus offset, with one
 * residual from Compare, which Equal also calls. With makes a shallow copy that changes only scale
 * and offset, so First, Second and Entities are shared with the copy.
 */
using System.Collections.Immutable;
using System.Linq;

namespace Grasshopper2.Types.Constraints.Consol.Constraints;
internal sealed class Relation : Constraint {
  public Relation(Measure first, Measure second, double scale = 1.0, double offset = 0.0) {
    First = first;
    Second = second;
    Scale = scale;
    Offset = offset;
    Entities = [.. first.Entities.AddRange(second.Entities).Distinct()];
  }

  public Measure First { get; }

  public Measure Second { get; }

  public double Scale { get; private set; }

  public double Offset { get; private set; }

  public override ImmutableArray<Entity> Entities { get; }

  public override int Count => 1;

  public Relation With(double scale, double offset) {
    var copy = (Relation)MemberwiseClone();
    copy.Scale = scale;
    copy.Offset = offset;
    return copy;
  }

  public override ImmutableArray<Dual> Evaluate(Reader reader) => [Compare(reader, First, Second, Scale, Offset)];

  internal static Dual Compare(Reader reader, Measure first, Measure second, double scale, double offset) {
    // When either measure can be infinite and the offset is zero, the inverses are compared as a
    // normalised difference instead, and epsilon keeps the denominator from being exactly zero
    // when both inverses are zero.
    if ((first.CanBeInfinite || second.CanBeInfinite) && offset == 0.0) {
      var firstInverse = first.Inverse(reader);
      var secondInverse = second.Inverse(reader);
      double epsilon = 1e-12 / reader.Scale;
      return reader.Scale * (secondInverse - scale * firstInverse) / (secondInverse + scale * firstInverse + epsilon);
    }
    // Otherwise the difference is wrapped by the first measure's period and weighted; for example,
    // values 5 and 2 with scale 2 and offset 1 give 5 − 5 = 0.
    return Measure.Wrap(first.Value(reader) - (scale * second.Value(reader) + offset), first.Period) * first.Weight(reader);
  }
}
