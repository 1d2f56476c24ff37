using System;
using System.Collections.Immutable;
using System.Threading;

namespace Grasshopper2.Types.Constraints.Consol.Numerics
{
  /// <summary>
  /// A column-pivoted QR factorisation. The pivoting is what makes the rank decision deterministic: on every
  /// pass the candidate column with the largest remaining norm is taken, so besides finding the rank it yields
  /// the permutation numbering the columns in that order, and the dependent columns, the ones past the rank,
  /// are the least important parameters.
  /// </summary>
  internal sealed class PivotedQr
  {
    private readonly double[,] _r;

    /// <summary>Factorises a copy of <paramref name="matrix"/>, stopping where the remaining columns become negligible.</summary>
    /// <param name="tolerance">Fraction of the largest column norm below which a column is dropped.</param>
    public PivotedQr(double[,] matrix, double tolerance = 1e-9, CancellationToken cancellationToken = default)
    {
      var rows = matrix.GetLength(0);
      var columns = matrix.GetLength(1);
      _r = (double[,])matrix.Clone();

      var permutation = new int[columns];

      for (var i = 0; i < columns; i++)
        permutation[i] = i;

      var rank = 0;
      var largest = 0d;
      // There are at most min(rows, columns) reflections, so the rank can be no more than that.
      var passes = Math.Min(rows, columns);

      for (var column = 0; column < passes; column++)
      {
        cancellationToken.ThrowIfCancellationRequested();

        // The column with the largest norm in the rows still to be reduced is taken next.
        var pivot = column;
        var pivoting = -1d;

        // Only rows from the current one down count, since the rows above are already reduced.
        for (var candidate = column; candidate < columns; candidate++)
        {
          var norm = 0d;

          for (var row = column; row < rows; row++)
            norm += _r[row, candidate] * _r[row, candidate];

          // The strict comparison keeps the leftmost column on ties, which makes the choice
          // repeatable.
          if (norm > pivoting)
          {
            pivoting = norm;
            pivot = candidate;
          }
        }

        var norm2 = Math.Sqrt(pivoting);

        // The first pivot has the largest norm of all, so later columns are measured against it.
        if (column == 0)
          largest = norm2;

        // An all-zero matrix stops at rank 0; with tolerance 1e-9 and a first norm of 10, a column
        // under 1e-8 ends the loop.
        if (norm2 == 0 || norm2 <= tolerance * largest)
          break;

        if (pivot != column)
        {
          // Whole columns are swapped, including rows already reduced, so R stays consistent with
          // the permutation.
          for (var row = 0; row < rows; row++)
          {
            var swap = _r[row, column];
            _r[row, column] = _r[row, pivot];
            _r[row, pivot] = swap;
          }

          var swap2 = permutation[column];
          permutation[column] = permutation[pivot];
          permutation[pivot] = swap2;
        }

        // The reflector that takes the column onto the first coordinate axis. The sign comes out opposite to
        // the leading entry, so forming the reflector is free of cancellation.
        var alpha = _r[column, column] > 0 ? -norm2 : norm2;
        var reflector = new double[rows - column];

        for (var row = column; row < rows; row++)
          reflector[row - column] = _r[row, column];

        reflector[0] -= alpha;

        var reflected = 0d;

        foreach (var component in reflector)
          reflected += component * component;

        // A zero reflector means the column is already on the axis, and dividing by it would give
        // NaN.
        if (reflected > 0)
        {
          for (var candidate = column; candidate < columns; candidate++)
          {
            var p = 0d;

            for (var row = column; row < rows; row++)
              p += reflector[row - column] * _r[row, candidate];

            var rho = 2 * p / reflected;

            for (var row = column; row < rows; row++)
              _r[row, candidate] -= rho * reflector[row - column];
          }
        }

        // The column is now alpha on the diagonal and zero below it; it is written out to remove
        // rounding noise.
        _r[column, column] = alpha;

        for (var row = column + 1; row < rows; row++)
          _r[row, column] = 0;

        rank++;
      }

      Rank = rank;
      Permutation = ImmutableArray.Create(permutation);
    }

    /// <summary>The rank the factorisation settled on: the number of columns worth keeping.</summary>
    public int Rank { get; }

    /// <summary>
    /// The columns, in order of how much each of them is worth: the first <see cref="Rank"/> of them keep their
    /// places, the rest are the ones to drop.
    /// </summary>
    public ImmutableArray<int> Permutation { get; }

    /// <summary>
    /// How each of the <c>columns - Rank</c> dropped columns is built out of the kept ones, as an
    /// <c>Rank × dependent</c> matrix: expressed in the permuted order, each dropped column is the kept ones
    /// times one of these.
    /// </summary>
    public double[,] Coupling()
    {
      // A full-rank matrix has no dependent columns, and the result is Rank × 0.
      var dependent = _r.GetLength(1) - Rank;
      var coupling = new double[Rank, dependent];

      for (var d = 0; d < dependent; d++)
      {
        // Back substitution through the upper-triangular leading block, whose diagonal entries are
        // nonzero because the loop stopped before any negligible pivot.
        for (var row = Rank - 1; row >= 0; row--)
        {
          var sum = _r[row, Rank + d];

          for (var column = row + 1; column < Rank; column++)
            sum -= _r[row, column] * coupling[column, d];

          coupling[row, d] = sum / _r[row, row];
        }
      }

      return coupling;
    }
  }
}
