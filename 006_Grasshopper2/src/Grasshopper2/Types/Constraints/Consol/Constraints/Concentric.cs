using System;
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints
{
  /// <summary>Two circles, arcs or bends, or a point and one of them, sharing a centre.</summary>
  internal sealed class Concentric : Constraint
  {
    public Concentric(Entity first, Entity second)
    {
      // At most one point, and anything that is not a point has to be round.
      if ((first is Point ? 1 : 0) + (second is Point ? 1 : 0) > 1 || (!Measure.IsRound(first) && !(first is Point) || !Measure.IsRound(second) && !(second is Point)))
        throw new ArgumentException("Concentric needs two circles, arcs or bends, or a point and one of those.");

      First = first;
      Second = second;
      Entities = ImmutableArray.Create(first, second);
    }

    public Entity First { get; }
    public Entity Second { get; }
    public override ImmutableArray<Entity> Entities { get; }
    public override int Count => 2;

    public override ImmutableArray<Dual> Evaluate(Reader reader)
    {
      var centre1 = CentreOf(First);
      var centre2 = CentreOf(Second);

      // Both centres are points, so the residual is just their x and y gap.
      if (centre1 != null && centre2 != null)
      {
        var gap = reader.Location(centre1) - reader.Location(centre2);
        return ImmutableArray.Create(gap.X, gap.Y);
      }

      // With only one centre point, the other curve's carrier is measured about that point.
      if (centre1 != null)
        return AtCentre(reader, centre1, Second);

      if (centre2 != null)
        return AtCentre(reader, centre2, First);

      // Two bends: both carriers are measured about the first one's origin, and the difference is normalised so
      // the residual keeps the scale of the point form.
      var circle = reader.Carrier(First);
      var moved = reader.Carrier(Second).MoveOrigin(circle.Origin);
      var h = moved.A * circle.B - circle.A * moved.B;
      // The regulariser keeps the weight above zero when both A terms vanish; dividing it by the
      // scale squared keeps it the same size for sketches of any size.
      var regulariser = 1e-12 / (reader.Scale * reader.Scale);
      var weight = Dual.Sqrt(circle.A * circle.A + moved.A * moved.A + regulariser);

      return ImmutableArray.Create(reader.Scale * h.X / weight, reader.Scale * h.Y / weight);
    }

    /// <summary>The residuals of a point held at the centre of a bend.</summary>
    private static ImmutableArray<Dual> AtCentre(Reader reader, Point point, Entity bend)
    {
      // Moving the carrier's origin to the point turns B into that point's offset from the centre.
      var h = reader.Carrier(bend).MoveOrigin(reader.Location(point)).B;

      return ImmutableArray.Create(reader.Scale * h.X, reader.Scale * h.Y);
    }

    private static Point CentreOf(Entity entity) => entity switch
    {
      Point point => point,
      Circle circle => circle.Centre,
      Arc arc => arc.Centre,
      _ => null,
    };
  }
}
