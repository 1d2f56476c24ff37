/*
 * Marks a point as fixed but adds no residuals, since Count is zero and Evaluate is empty, so it
 * only lists the point as its entity.
 */
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints;
internal sealed class Fix : Constraint {
  public Fix(Point point) {
    Point = point;
    Entities = [point];
  }

  public Point Point { get; }

  public override ImmutableArray<Entity> Entities { get; }

  public override int Count => 0;

  public override ImmutableArray<Dual> Evaluate(Reader reader) => ImmutableArray<Dual>.Empty;
}
