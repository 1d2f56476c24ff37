using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Grasshopper2.Types.Constraints.Consol.Constraints;

namespace Grasshopper2.Types.Constraints.Consol;

/// <summary>
/// The least-squares problem of one solve: the constraints gathered as terms, the roots that may
/// move, and the damped iteration applied to them.
/// </summary>
internal sealed class Problem
{
    private readonly Sketch _sketch;
    private readonly double[] _values;
    private readonly Reader _reader;
    private readonly SolveOptions _options;
    private readonly Term[] _terms;
    private readonly int _rows;
    private readonly int[] _roots;
    private readonly Dictionary<int, int> _columns = new Dictionary<int, int>();
    private readonly Bend?[] _arcs;
    private readonly double[] _scales;
    private readonly bool[] _frozen;
    private readonly bool _byColumns;
    private readonly System.Threading.CancellationToken _cancellation;

    /// <summary>Gathers the terms and the movable roots of the given sketch.</summary>
    public Problem(
        Sketch sketch,
        double[] values,
        SolveOptions options,
        IEnumerable<Constraint> hard,
        IEnumerable<Constraint> soft,
        ISet<int> pinned,
        bool everyLiveSlot,
        System.Threading.CancellationToken cancellation)
    {
        _sketch = sketch;
        _cancellation = cancellation;
        _values = values;
        _options = options;
        _reader = new Reader(values, sketch.Roots, sketch.CharacteristicLength);

        // The rows: the hard constraints first, then the soft ones.
        var terms = new List<Term>();
        int rows = 0;

        // The constraints the entities of the sketch carry count as hard.
        var carried = sketch.Entities.SelectMany(entity => entity.Constraints);
        // Constraints with no rows are dropped, so every term owns at least one row and offsets
        // stay contiguous.
        foreach (var constraint in hard.Concat(carried).Where(c => c.Count > 0))
        {
            terms.Add(new Term(constraint, rows));
            // Offsets run on without gaps, so a term's rows are Offset to Offset plus Count minus
            // one.
            rows += constraint.Count;
        }

        foreach (var constraint in soft)
        {
            // Soft rows follow all hard rows; anchors and drags take their own weights, while hard
            // terms keep a weight of one.
            terms.Add(new Term(constraint, rows, constraint is Anchor ? options.AnchorWeight : options.DragWeight, soft: true));
            rows += constraint.Count;
        }

        _terms = terms.ToArray();
        _rows = rows;

        // Either every live root, or only those the constraints reach.
        var slots = everyLiveSlot
            ? sketch.LiveRoots()
            : _terms.SelectMany(term => term.Constraint.Slots).Select(sketch.Root).Distinct().ToImmutableArray();

        // Fixed and pinned roots get no column, so they never move and the constraints reading
        // them see them as constants.
        _roots = slots.Where(root => !sketch.IsFixed(root) && !pinned.Contains(root)).ToArray();
        for (int c = 0; c < _roots.Length; c++)
            _columns[_roots[c]] = c;

        foreach (var term in _terms)
        {
            // Slots that share a root collapse to one column, so a term lists a column at most
            // once.
            term.Columns = term.Constraint.Slots
                .Select(sketch.Root)
                .Distinct()
                .Where(_columns.ContainsKey)
                .Select(root => _columns[root])
                .ToArray();
        }

        // The arc that owns each bulge column, so that column can be scaled by the arc's half-chord.
        _arcs = new Bend?[_roots.Length];
        foreach (var arc in sketch.Entities.OfType<Bend>())
        {
            int col;
            // An arc whose bulge root is fixed or pinned has no column and so is never scaled or
            // limited.
            if (_columns.TryGetValue(sketch.Root(arc.Bulge), out col))
                _arcs[col] = arc;
        }

        _scales = new double[_roots.Length];
        _frozen = new bool[_roots.Length];

        // The normal matrix is formed over whichever of columns and rows is fewer.
        _byColumns = _roots.Length < _rows;
    }

    /// <summary>The number of rows.</summary>
    public int Rows => _rows;

    /// <summary>The number of movable columns.</summary>
    public int Columns => _roots.Length;

    /// <summary>The roots of the movable columns, in column order.</summary>
    public IReadOnlyList<int> Roots => _roots;

    /// <summary>The characteristic scale of the solve, a length.</summary>
    public double Scale => _reader.Scale;

    /// <summary>The constraint that owns each row, for reports.</summary>
    public Constraint[] RowOwners()
    {
        var owners = new Constraint[_rows];
        foreach (var term in _terms)
        {
            for (int i = 0; i < term.Constraint.Count; i++)
                owners[term.Offset + i] = term.Constraint;
        }

        return owners;
    }

    /// <summary>The weighted residual of each row, in the current values.</summary>
    public double[] Residuals()
    {
        var f = new double[_rows];
        foreach (var term in _terms)
        {
            var values = term.Constraint.Evaluate(_reader);
            for (int i = 0; i < term.Constraint.Count; i++)
                f[term.Offset + i] = term.Weight * values[i].Value;
        }

        return f;
    }

    /// <summary>The size of the largest hard residual.</summary>
    public double LargestHardResidual() => LargestHard(Residuals());

    /// <summary>The Jacobian as a dense matrix, for the off-line checks.</summary>
    public double[,] DenseJacobian()
    {
        var J = new double[_rows, Columns];
        var jacobian = Jacobian();
        for (int j = 0; j < jacobian.Length; j++)
        {
            foreach (var entry in jacobian[j])
                J[entry.Row, j] = entry.Value;
        }

        return J;
    }

    /// <summary>Runs the iteration and reports whether it settled, on how many runs and leaving how large a violation.</summary>
    public (bool Converged, int Iterations, double Residual) Run(bool leastSquares, double accept)
    {
        _cancellation.ThrowIfCancellationRequested();
        var f = Residuals();
        double cost = SumOfSquares(f);
        // Lambda carries over between outer runs, so a well-behaved problem keeps a small damping.
        double lambda = 1e-9;
        int iterations = 0;
        bool unfrozen = false;
        // A least-squares solve always runs, since it also lowers the soft residuals once the hard
        // ones are met.
        bool exact = !leastSquares && IsExact(f);

        while (!exact && iterations < _options.MaxIterations)
        {
            _cancellation.ThrowIfCancellationRequested();
            iterations++;
            var jacobian = Jacobian();
            var gradient = Gradient(jacobian, f);
            bool stationary = IsSettled(jacobian, gradient);

            bool accepted = false;
            double gain = 0;
            if (!stationary)
            {
                var normal = NormalMatrix(jacobian);
                double scale = 0;
                for (int j = 0; j < normal.GetLength(0); j++)
                    scale = System.Math.Max(scale, normal[j, j]);

                if (scale == 0)
                    scale = 1;

                // Each refused trial raises lambda tenfold; past 1e6 this outer run gives up
                // without a step.
                while (lambda < 1e6)
                {
                    _cancellation.ThrowIfCancellationRequested();
                    var delta = Step(jacobian, normal, f, gradient, lambda * scale);
                    if (delta is not null)
                    {
                        // The values are saved before the trial so a step that does not lower the
                        // cost can be undone exactly.
                        var saved = (double[])_values.Clone();
                        var frozen = Apply(delta);
                        var trial = Residuals();
                        double next = SumOfSquares(trial);
                        if (next < cost)
                        {
                            // Arcs cut back to the largest bulge are left out of later Jacobians.
                            foreach (int column in frozen)
                                _frozen[column] = true;

                            gain = cost - next;
                            f = trial;
                            cost = next;
                            // On success, damping drops tenfold, but never below 1e-15.
                            lambda = System.Math.Max(lambda * 0.1, 1e-15);
                            accepted = true;
                            break;
                        }

                        System.Array.Copy(saved, _values, saved.Length);
                    }

                    lambda *= 10;
                }
            }

            if (!leastSquares)
                exact = IsExact(f);

            if (exact)
                break;

            // Progress has stalled: thaw the frozen arcs once and go on, otherwise stop.
            if (stationary || !accepted || gain <= 1e-14 * (cost + gain))
            {
                // The thaw happens only once, and only when something is frozen; otherwise a stall
                // ends the run.
                if (unfrozen)
                    break;

                if (!_frozen.Any(frozen => frozen))
                    break;

                for (int j = 0; j < _frozen.Length; j++)
                    _frozen[j] = false;

                unfrozen = true;
                // The damping is reset after thawing, since the freed arc columns change the
                // problem's shape.
                lambda = 1e-9;
            }
        }

        double largest = LargestHard(f);
        double threshold = System.Math.Max(accept, _options.Tolerance * Scale);
        // A least-squares solve never reports convergence; only its iterations and largest hard
        // residual count.
        return (!leastSquares && largest <= threshold, iterations, largest);
    }

    /// <summary>Forms the Jacobian as rows of non-zeros per column, differentiating along each root.</summary>
    private List<Entry>[] Jacobian()
    {
        // Each bulge column is scaled by the inverse of its arc's half-chord; a vanishing chord keeps a scale of one.
        for (int j = 0; j < Columns; j++)
        {
            // The scales are recomputed at every Jacobian because chords change as the points
            // move.
            _scales[j] = 1;
            var arc = _arcs[j];
            if (arc is null)
                continue;

            double ex = _values[_sketch.Root(arc.End.X)] - _values[_sketch.Root(arc.Start.X)];
            double ey = _values[_sketch.Root(arc.End.Y)] - _values[_sketch.Root(arc.Start.Y)];
            // For a chord from (0,0) to (4,0) the half-chord is 2, so the bulge column is scaled
            // by 0.5.
            double chord = 0.5 * System.Math.Sqrt(ex * ex + ey * ey);
            if (chord > 1e-12)
                _scales[j] = 1 / chord;
        }

        var jacobian = new List<Entry>[Columns];
        for (int j = 0; j < Columns; j++)
            jacobian[j] = new List<Entry>();

        foreach (var term in _terms)
        {
            foreach (int c in term.Columns)
            {
                // Frozen columns get no entries, which leaves them with zero gradient and, under
                // damping, a zero step.
                if (_frozen[c])
                    continue;

                // The reader is seeded with this column's root, so Derivative holds the partial
                // derivative along that root.
                var values = term.Constraint.Evaluate(_reader.WithSeed(_roots[c]));
                for (int i = 0; i < term.Constraint.Count; i++)
                {
                    // The weight is applied as in Residuals, so J stays the Jacobian of the
                    // weighted residual vector.
                    double value = term.Weight * values[i].Derivative * _scales[c];
                    // Only non-zero entries are kept, and NormalMatrix and Gradient rely on the
                    // lists being sparse.
                    if (value != 0)
                        jacobian[c].Add(new Entry(term.Offset + i, value));
                }
            }
        }

        return jacobian;
    }

    private double[] Gradient(List<Entry>[] jacobian, double[] f)
    {
        var gradient = new double[Columns];
        for (int j = 0; j < Columns; j++)
        {
            foreach (var entry in jacobian[j])
                gradient[j] += entry.Value * f[entry.Row];
        }

        return gradient;
    }

    /// <summary>Reports whether every column's directional slope is small against its own size.</summary>
    private bool IsSettled(List<Entry>[] jacobian, double[] gradient)
    {
        // The threshold is a length, scaled by Scale, so the test does not depend on the size of
        // the sketch.
        double stationary = 0.001 * _options.Tolerance * Scale;
        for (int j = 0; j < Columns; j++)
        {
            double magnitude = 0;
            foreach (var entry in jacobian[j])
                magnitude += entry.Value * entry.Value;

            // A column with no entries cannot keep the iteration going.
            if (magnitude > 0 && System.Math.Abs(gradient[j]) > stationary * System.Math.Sqrt(magnitude))
                return false;
        }

        return true;
    }

    /// <summary>Forms JᵀJ, or JJᵀ where there are fewer rows than columns.</summary>
    private double[,] NormalMatrix(List<Entry>[] jacobian)
    {
        if (!_byColumns)
        {
            // By rows: JJᵀ, from the pairs of entries in each column.
            var normal = new double[_rows, _rows];
            foreach (var column in jacobian)
            {
                foreach (var a in column)
                {
                    // Every pair within one column adds to JJᵀ, including a row paired with itself
                    // on the diagonal.
                    foreach (var b in column)
                        normal[a.Row, b.Row] += a.Value * b.Value;
                }
            }

            return normal;
        }
        else
        {
            // By columns: JᵀJ, from the pairs of entries in each row.
            var byRows = new List<Entry>?[_rows];
            for (int j = 0; j < Columns; j++)
            {
                foreach (var entry in jacobian[j])
                    (byRows[entry.Row] ??= new List<Entry>()).Add(new Entry(j, entry.Value));
            }

            var normal = new double[Columns, Columns];
            foreach (var row in byRows)
            {
                if (row is null)
                    continue;

                foreach (var a in row)
                {
                    foreach (var b in row)
                        normal[a.Row, b.Row] += a.Value * b.Value;
                }
            }

            return normal;
        }
    }

    /// <summary>Solves the damped normal equations, cutting the step to the size a step may be taken at.</summary>
    private double[]? Step(List<Entry>[] jacobian, double[,] normal, double[] f, double[] gradient, double lambda)
    {
        int n = normal.GetLength(0);
        var damped = (double[,])normal.Clone();
        for (int i = 0; i < n; i++)
            damped[i, i] += lambda;

        double[] step;
        if (_byColumns)
        {
            var delta = Numerics.Cholesky.Solve(damped, gradient, _cancellation);
            // A null from Cholesky means the damped matrix could not be factored; the caller then
            // raises lambda and tries again.
            if (delta is null)
                return null;

            step = delta;
        }
        else
        {
            var z = Numerics.Cholesky.Solve(damped, f, _cancellation);
            if (z is null)
                return null;

            step = new double[Columns];
            // By rows, the step is Jᵀz with (JJᵀ + λI)z = f, which equals the column-form step.
            for (int j = 0; j < Columns; j++)
            {
                foreach (var entry in jacobian[j])
                    step[j] += entry.Value * z[entry.Row];
            }
        }

        // The step is capped at the largest size allowed, then scaled back into each column's units.
        double norm = System.Math.Sqrt(SumOfSquares(step));
        double cap = _options.MaxStep * Scale;
        // For example, a norm of 10 against a cap of 2 shrinks every component by 0.2 before the
        // column scales are applied.
        double bound = norm > cap ? cap / norm : 1;
        for (int j = 0; j < Columns; j++)
            step[j] *= bound * _scales[j];

        // A step holding a NaN is refused.
        return step.Any(double.IsNaN) ? null : step;
    }

    /// <summary>Moves the movable values and reports the arcs that hit their bend limit.</summary>
    private List<int> Apply(double[] step)
    {
        var hit = new List<int>();
        double limit = _options.MaxBulge;
        for (int j = 0; j < Columns; j++)
        {
            // The step is subtracted because it solves against the gradient Jᵀf, in the direction
            // that lowers the cost.
            double bulge = _values[_roots[j]] - step[j];
            if (_arcs[j] is not null && System.Math.Abs(bulge) > limit)
            {
                // Only arc columns are limited; a bulge of 3 with a limit of 1 becomes 1 and keeps
                // its sign.
                bulge = System.Math.Sign(bulge) * limit;
                hit.Add(j);
            }

            _values[_roots[j]] = bulge;
        }

        return hit;
    }

    /// <summary>
    /// Tolerance is relative; it is scaled to a length by Scale.
    /// </summary>
    private bool IsExact(double[] f) => LargestHard(f) <= _options.Tolerance * Scale;

    private double LargestHard(double[] f)
    {
        double largest = 0;
        foreach (var term in _terms)
        {
            // Soft rows are left out, so drags and anchors never decide exactness or convergence.
            if (term.Soft)
                continue;

            for (int i = 0; i < term.Constraint.Count; i++)
                largest = System.Math.Max(largest, System.Math.Abs(f[term.Offset + i]));
        }

        return largest;
    }

    private static double SumOfSquares(double[] f)
    {
        double sum = 0;
        foreach (double x in f)
            sum += x * x;

        return sum;
    }

    /// <summary>A constraint's place in the matrix, and its columns.</summary>
    private sealed class Term
    {
        public Term(Constraint constraint, int offset, double weight = 1, bool soft = false)
        {
            Constraint = constraint;
            Offset = offset;
            Weight = weight;
            Soft = soft;
        }

        public Constraint Constraint { get; }

        public int Offset { get; }

        public double Weight { get; }

        public bool Soft { get; }

        /// <summary>
        /// The columns are filled after the roots are known; until then the array is empty.
        /// </summary>
        public int[] Columns { get; set; } = System.Array.Empty<int>();
    }

    /// <summary>A Jacobian entry: a row and its value in the current column.</summary>
    private readonly struct Entry
    {
        public Entry(int row, double value)
        {
            Row = row;
            Value = value;
        }

        public int Row { get; }

        public double Value { get; }
    }
}
