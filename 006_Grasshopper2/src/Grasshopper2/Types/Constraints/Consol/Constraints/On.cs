/*
 * Keeps a point on a curve: the reader supplies the curve's carrier, and evaluating that carrier
 * at the point's location gives the single residual.
 */
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints;
internal sealed class On : Constraint {
  public On(Point point, Entity curve) {
    Point = point;
    Curve = curve;
    Entities = [point, curve];
  }

  public Point Point { get; }

  public Entity Curve { get; }

  public override ImmutableArray<Entity> Entities { get; }

  public override int Count => 1;

  public override ImmutableArray<Dual> Evaluate(Reader reader) {
    var carrier = reader.Carrier(Curve);
    return [carrier.Evaluate(reader.Location(Point))];
  }
}
