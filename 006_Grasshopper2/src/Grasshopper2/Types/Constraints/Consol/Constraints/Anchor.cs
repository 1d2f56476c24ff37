/*
 * Pins one solver slot to a fixed value, with one residual: the slot's value minus that value,
 * scaled by half a bend's chord length when a bend is given.
 */
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints;
internal sealed class Anchor : Constraint {
  private readonly int _slot;
  private readonly double _value;
  private readonly Bend? _bend;

  public Anchor(int slot, double value, Bend? bend) {
    _slot = slot;
    _value = value;
    _bend = bend;
  }

  public override ImmutableArray<Entity> Entities => [];

  public override ImmutableArray<int> Slots => [_slot];

  public override int Count => 1;

  public override ImmutableArray<Dual> Evaluate(Reader reader) {
    var residual = reader[_slot] - _value;
    if (_bend is not null) {
      // Example: slot 3, value 1 and chord length 4 give (3 − 1) × 0.5 × 4 = 4.
      residual *= 0.5 * reader.Chord(_bend).Length.Value;
    }
    return [residual];
  }
}
