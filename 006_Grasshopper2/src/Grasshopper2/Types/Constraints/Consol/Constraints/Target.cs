/*
 * Pulls a point to fixed coordinates with two residuals, its x and y slot values minus the
 * targets; a point at (3, 4) aimed at (1, 1) gives 2 and 3.
 */
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints;
internal sealed class Target : Constraint {
  private readonly double _x;
  private readonly double _y;

  public Target(Point point, double x, double y) {
    Point = point;
    _x = x;
    _y = y;
    Entities = [point];
  }

  public Point Point { get; }

  public override ImmutableArray<Entity> Entities { get; }

  public override int Count => 2;

  public override ImmutableArray<Dual> Evaluate(Reader reader) => [
    reader[Point.X] - _x,
    reader[Point.Y] - _y,
  ];
}
