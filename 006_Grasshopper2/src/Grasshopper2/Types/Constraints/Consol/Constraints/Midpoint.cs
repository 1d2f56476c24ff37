/*
 * Ties a point to the middle of a line, arc or bend and throws for any other curve. It gives two
 * residuals, the x and y parts of the point's location minus the curve's middle as the reader
 * computes it.
 */
using System;
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints;
internal sealed class Midpoint : Constraint {
  public Midpoint(Point point, Entity curve) {
    if (curve is not Line and not Arc and not Bend) {
      throw new ArgumentException("Only lines, arcs and bends have a midpoint.", nameof(curve));
    }
    Point = point;
    Curve = curve;
    Entities = [point, curve];
  }

  public Point Point { get; }

  public Entity Curve { get; }

  public override ImmutableArray<Entity> Entities { get; }

  public override int Count => 2;

  public override ImmutableArray<Dual> Evaluate(Reader reader) {
    var difference = reader.Location(Point) - reader.Middle(Curve);
    return [difference.X, difference.Y];
  }
}
