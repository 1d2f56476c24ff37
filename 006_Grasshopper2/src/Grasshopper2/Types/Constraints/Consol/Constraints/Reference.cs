/*
 * Holds a measure without constraining it: Count is zero and Evaluate returns nothing, but the
 * measure's entities are listed as the constraint's entities.
 */
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints;
internal sealed class Reference : Constraint {
  public Reference(Measure measure) => Measure = measure;

  public Measure Measure { get; }

  public override ImmutableArray<Entity> Entities => Measure.Entities;

  public override int Count => 0;

  public override ImmutableArray<Dual> Evaluate(Reader reader) => ImmutableArray<Dual>.Empty;
}
