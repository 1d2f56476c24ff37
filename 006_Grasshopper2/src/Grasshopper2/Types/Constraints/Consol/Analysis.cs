namespace Grasshopper2.Types.Constraints.Consol;

using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using Constraints;

/// <summary>
/// The structural grade of a sketch's current state &#8212; how much freedom its constraints leave, and which
/// constraints add nothing. Computed on demand from the Jacobian of the sketch's own equations, so it reflects the
/// committed sketch exactly.
/// </summary>
internal sealed class Analysis
{
    private readonly Sketch _sketch;
    private readonly ImmutableHashSet<int> _determined;

    private Analysis(Sketch sketch, int unknowns, int equations, int rank, ImmutableHashSet<int> determined, ImmutableArray<Constraint> redundant)
    {
        _sketch = sketch;
        Unknowns = unknowns;
        Equations = equations;
        Rank = rank;
        _determined = determined;
        Redundant = redundant;
    }

    /// <summary>The number of unknowns, one per live slot.</summary>
    public int Unknowns { get; }

    /// <summary>The number of equation rows the sketch declares.</summary>
    public int Equations { get; }

    /// <summary>The rank of the Jacobian &#8212; the number of degrees of freedom the sketch actually removes.</summary>
    public int Rank { get; }

    /// <summary>The number of degrees of freedom remaining: positive when the sketch can still move.</summary>
    public int Freedom => Unknowns - Rank;

    /// <summary>The number of equation rows in excess of the rank: positive when the sketch is over-constrained.</summary>
    public int Excess => Equations - Rank;

    /// <summary>The net balance: <see cref="Freedom"/> less <see cref="Excess"/>.</summary>
    public int Balance => Freedom - Excess;

    /// <summary>
    /// The declared constraints whose rows depend linearly on earlier rows, so that each one removes nothing the rest
    /// of the sketch has not already removed.
    /// </summary>
    public ImmutableArray<Constraint> Redundant { get; }

    /// <summary>
    /// Gets a value indicating whether the <paramref name="slot"/> is held motionless, either anchored to a fixed
    /// sketch coordinate or by the constraints alone.
    /// </summary>
    /// <param name="slot">The slot to test.</param>
    public bool IsDetermined(int slot)
    {
        // Slots are compared through their root, so a slot aliased to a fixed or determined slot
        // counts as determined too.
        int root = _sketch.Root(slot);
        return _sketch.IsFixed(root)
            || _determined.Contains(root);
    }

    /// <summary>
    /// Gets a value indicating whether every slot of the <paramref name="entity"/> is determined.
    /// </summary>
    /// <param name="entity">The entity to test.</param>
    public bool IsDetermined(Entity entity)
        => entity.Slots.All(IsDetermined);

    /// <summary>
    /// Builds a grade from the committed values alone; the analysis works on a copy of the values,
    /// and a cancelled token throws before any work and again inside each QR factorisation.
    /// </summary>
    public static Analysis Of(Sketch sketch, SolveOptions? options = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        options ??= SolveOptions.Default;

        // No extra constraints and no held slots, so the grade reflects only what the sketch
        // itself declares.
        var problem = new Problem(
            sketch,
            sketch.CopyValues(),
            options,
            sketch.Constraints,
            System.Array.Empty<Constraint>(),
            new HashSet<int>(),
            everyLiveSlot: true,
            cancellationToken);

        int rows = problem.Rows;
        int columns = problem.Columns;
        // With no equations nothing is removed: every unknown stays free, and no slot is
        // determined except those anchored to fixed coordinates.
        if (rows == 0)
            return new Analysis(sketch, columns, 0, 0, ImmutableHashSet<int>.Empty, ImmutableArray<Constraint>.Empty);

        var jacobian = problem.DenseJacobian();

        // --- the coupling structure over the unknowns --------------------------------------------------------
        //
        // A pivot column whose coupling to every dependent column vanishes is held by the constraints alone.
        var columnQr = new Numerics.PivotedQr(jacobian, 1e-9, cancellationToken);
        var coupling = columnQr.Coupling();
        // The number of unknowns that the rank leaves unpivoted; for example 10 columns at rank 7
        // give 3 dependent columns.
        int dependent = columns - columnQr.Rank;
        var builder = ImmutableHashSet.CreateBuilder<int>();
        // A pivot column is held only if none of the dependent columns can move it, which is when
        // its coupling to each of them stays within the tolerance.
        for (int k = 0; k < columnQr.Rank; k++)
        {
            bool couples = false;
            for (int d = 0; d < dependent; d++)
                couples |= System.Math.Abs(coupling[k, d]) > 1e-8;
            if (!couples)
                builder.Add(problem.Roots[columnQr.Permutation[k]]);
        }

        // --- the redundant equations, in declaration order ---------------------------------------------------

        var transposed = new double[columns, rows];
        for (int r = 0; r < rows; r++)
        for (int c = 0; c < columns; c++)
            transposed[c, r] = jacobian[r, c];

        var rowQr = new Numerics.PivotedQr(transposed, 1e-9, cancellationToken);
        var owners = problem.RowOwners();
        // Several redundant rows can come from one constraint, so the owners are made distinct;
        // for example rank 5 of 8 rows leaves rows 5, 6 and 7 to name their owners.
        var redundant = Enumerable.Range(rowQr.Rank, rows - rowQr.Rank)
            .Select(k => owners[rowQr.Permutation[k]])
            .Distinct()
            .ToImmutableArray();

        // The column rank is used as the rank; the row factorisation serves only to name the
        // redundant constraints.
        return new Analysis(sketch, columns, rows, columnQr.Rank, builder.ToImmutable(), redundant);
    }
}
