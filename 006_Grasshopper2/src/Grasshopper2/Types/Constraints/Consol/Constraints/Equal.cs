/*
 * Constrains two or more distinct curves to share one length or one radius. It gives one residual
 * per curve after the first, each comparing that curve's measure with the first curve's through
 * Relation.Compare at scale 1 and offset 0. Without rebuilds the constraint from the curves whose
 * ids were not removed and keeps the same id, or returns null when fewer than two remain.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Grasshopper2.Types.Constraints.Consol.Constraints;
internal sealed class Equal : Constraint {
  public Equal(MeasureKind kind, IEnumerable<Entity> curves) {
    if (kind is not MeasureKind.Length and not MeasureKind.Radius) {
      throw new ArgumentException("Equal compares lengths or radii.", nameof(kind));
    }
    // Duplicates are dropped before the count check, so passing one curve twice still throws.
    Curves = [.. curves.Distinct()];
    if (Curves.Length < 2) {
      throw new ArgumentException("Equal needs at least two curves.", nameof(curves));
    }
    Kind = kind;
    Measures = [.. Curves.Select(curve => kind == MeasureKind.Length ? Measure.Length(curve) : Measure.Radius(curve))];
  }

  public MeasureKind Kind { get; }

  public ImmutableArray<Entity> Curves { get; }

  public ImmutableArray<Measure> Measures { get; }

  public override ImmutableArray<Entity> Entities => Curves;

  /// <summary>
  /// Three curves give two residuals: first against second and first against third.
  /// </summary>
  public override int Count => Curves.Length - 1;

  public override ImmutableArray<Dual> Evaluate(Reader reader) {
    var residuals = ImmutableArray.CreateBuilder<Dual>(Count);
    for (int index = 1; index < Measures.Length; index++) {
      residuals.Add(Relation.Compare(reader, Measures[0], Measures[index], 1, 0));
    }
    return residuals.MoveToImmutable();
  }

  internal override Constraint? Without(ISet<ID> removed) {
    var curves = Curves.Where(curve => !removed.Contains(curve.Id)).ToArray();
    return curves.Length >= 2 ? new Equal(Kind, curves).WithId(Id) : null;
  }
}
