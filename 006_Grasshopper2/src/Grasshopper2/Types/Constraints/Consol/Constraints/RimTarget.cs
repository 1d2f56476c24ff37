/*
 * RimTarget and MiddleTarget pull curves toward fixed coordinates. RimTarget gives one residual,
 * the curve's carrier evaluated at (x, y), which is the same quantity On uses for a point.
 * MiddleTarget gives two residuals, the x and y offsets of a bend's middle from (x, y).
 */
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints;
internal sealed class RimTarget : Constraint {
  private readonly double _x;
  private readonly double _y;

  public RimTarget(Entity curve, double x, double y) {
    Curve = curve;
    _x = x;
    _y = y;
    Entities = [curve];
  }

  public Entity Curve { get; }

  public override ImmutableArray<Entity> Entities { get; }

  public override int Count => 1;

  public override ImmutableArray<Dual> Evaluate(Reader reader) => [
    reader.Carrier(Curve).Evaluate(new DualVector(_x, _y)),
  ];
}

internal sealed class MiddleTarget : Constraint {
  private readonly double _x;
  private readonly double _y;

  public MiddleTarget(Bend arc, double x, double y) {
    Bend = arc;
    _x = x;
    _y = y;
    Entities = [arc];
  }

  public Bend Bend { get; }

  public override ImmutableArray<Entity> Entities { get; }

  public override int Count => 2;

  public override ImmutableArray<Dual> Evaluate(Reader reader) {
    var middle = reader.Middle(Bend);
    return [middle.X - _x, middle.Y - _y];
  }
}
