/*
 * Records that two points share a place, listing both as its entities while adding no residuals to
 * the solve.
 */
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints
{
  /// <summary>Two points in the same place.</summary>
  internal sealed class Coincident : Constraint
  {
    public Coincident(Point first, Point second)
    {
      First = first;
      Second = second;
      Entities = ImmutableArray.Create<Entity>(first, second);
    }

    public Point First { get; }
    public Point Second { get; }
    public override ImmutableArray<Entity> Entities { get; }

    /// <summary>
    /// With a count of zero, Solver.Residual returns zero for this constraint without evaluating
    /// it.
    /// </summary>
    public override int Count => 0;
    public override ImmutableArray<Dual> Evaluate(Reader reader) => ImmutableArray<Dual>.Empty;
  }
}
