/*
 * Horizontal and Vertical each give one residual. Horizontal takes the difference of the two
 * points' y slots and Vertical the difference of their x slots. Both accept a line, whose start
 * and end are compared while only the line is listed as an entity, or two separate points, which
 * are both listed.
 */
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints;
internal sealed class Horizontal : Constraint {
  private readonly Point _first;
  private readonly Point _second;

  public Horizontal(Line line) {
    Entities = [line];
    _first = line.Start;
    _second = line.End;
  }

  public Horizontal(Point first, Point second) {
    Entities = [first, second];
    _first = first;
    _second = second;
  }

  public override ImmutableArray<Entity> Entities { get; }

  public override int Count => 1;

  /// <summary>
  /// Zero when both points share a y value; for example, y values 2 and 5 give 3.
  /// </summary>
  public override ImmutableArray<Dual> Evaluate(Reader reader) => [reader[_second.Y] - reader[_first.Y]];
}

internal sealed class Vertical : Constraint {
  private readonly Point _first;
  private readonly Point _second;

  public Vertical(Line line) {
    Entities = [line];
    _first = line.Start;
    _second = line.End;
  }

  public Vertical(Point first, Point second) {
    Entities = [first, second];
    _first = first;
    _second = second;
  }

  public override ImmutableArray<Entity> Entities { get; }

  public override int Count => 1;

  public override ImmutableArray<Dual> Evaluate(Reader reader) => [reader[_second.X] - reader[_first.X]];
}
