/*
 * Keeps an arc's end on the circle through its start about its centre; the residual is the end's
 * distance from the centre minus the start's, so distances 5 and 4 give 1.
 */
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints;
internal sealed class OnArcCircle : Constraint {
  public OnArcCircle(Arc arc) {
    Arc = arc;
    Entities = [arc];
  }

  public Arc Arc { get; }

  public override ImmutableArray<Entity> Entities { get; }

  public override int Count => 1;

  public override ImmutableArray<Dual> Evaluate(Reader reader) {
    var centre = reader.Location(Arc.Centre);
    return [(reader.Location(Arc.End) - centre).Length - (reader.Location(Arc.Start) - centre).Length];
  }
}
