using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Grasshopper2.Types.Constraints.Consol.Constraints
{
  /// <summary>
  /// A relationship between entities. Each one reports its own residuals, which measure how far the sketch is
  /// from satisfying it and are zero exactly when it is satisfied; the solver knows nothing else about which
  /// constraint is which, so new kinds only ever add residuals and a derivative for them.
  /// </summary>
  internal abstract class Constraint
  {
    /// <summary>The stable identifier of this constraint in the sketch, or no identity at all before one has been given.</summary>
    public ID Id { get; private set; }

    /// <summary>The entities this constraint refers to, in the order the residuals use them.</summary>
    public abstract ImmutableArray<Entity> Entities { get; }

    /// <summary>How many residuals this contributes.</summary>
    public abstract int Count { get; }

    /// <summary>The residuals of this constraint against the sketch the reader wraps.</summary>
    /// <param name="reader">The configuration to measure the constraint against.</param>
    public abstract ImmutableArray<Dual> Evaluate(Reader reader);

    /// <summary>Where in the sketch each of the values this constraint depends on is read from.</summary>
    public virtual ImmutableArray<int> Slots => Entities.SelectMany(entity => entity.Slots).Distinct().ToImmutableArray();

    /// <summary>What is left of this constraint once the given ids are removed; nothing by default.</summary>
    internal virtual Constraint Without(ISet<ID> removed) => null;

    /// <summary>A copy of this constraint with the given identifier.</summary>
    internal Constraint WithId(ID id)
    {
      // Constraints are shared between sketches, so a copy takes the id and the original stays
      // untouched.
      var copy = (Constraint)MemberwiseClone();
      copy.Id = id;
      return copy;
    }
  }
}
