/*
 * Finds line segments tangent to one curve, or to two curves at once, by sampling curve
 * parameters, bracketing each sample whose error is a local minimum, and refining each bracket
 * recursively. The caller supplies a factory that builds a TangentCurve for one parameter or a
 * parameter pair, and every search step compares that object's error, length, validity and
 * parameters. ErrorAtA and ErrorAtB measure the angle between a direction and each curve's tangent
 * under its constraint. FindAll drives the process: SpanParameters with SampleArray or SampleGrid
 * takes coarse samples, Minima picks brackets, and FindAllRecursive narrows each one through
 * Minimum. The surviving results are trimmed and sorted, then go through three culling steps, with
 * the tolerances and the cancellation token fixed at construction and shared by every step.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Rhino.Collections;
using Rhino.Geometry;

namespace CurveComponents.Lines;

/// <summary>
/// Specialized Geometry class for computing/storing line tangents between curves.
/// </summary>
sealed class TangentSystem
{
    #region Constructors
    /// <summary>
    /// Caller data stored with the system; nothing in this class reads it.
    /// </summary>
    public readonly object Tag;

    public readonly ICurve CurveA;

    /// <summary>
    /// May be null, in which case ErrorAtB reports infinite error; the two-parameter FindAll reads
    /// CurveB without a null check, so it requires a second curve.
    /// </summary>
    public readonly ICurve CurveB;

    public readonly TangentConstraint ConstraintA;

    public readonly TangentConstraint ConstraintB;

    /// <summary>
    /// Compared directly with Error values and VectorAngle results, so it is an angle in radians; a
    /// sample is only accepted as a tangent when its error is at or below it.
    /// </summary>
    public readonly double AngleTolerance;

    /// <summary>
    /// Drives three cutoffs: shorter tangents are dropped, it is the distance passed to
    /// IsCoincident, and a tenth of it is the smallest bracket the recursion will still split.
    /// </summary>
    public readonly double LengthTolerance;

    /// <summary>
    /// Checked on entry to each recursion level and before each sample is inspected, so a long
    /// search stops with OperationCanceledException.
    /// </summary>
    public readonly CancellationToken Token;

    /// <summary>
    /// Create a specialized Geometry class for computing/storing line tangents between curves.
    /// </summary>
    /// <param name="curveA">First curve.</param>
    /// <param name="constraintA">Tangent constraint at the first curve.</param>
    /// <param name="curveB">Optional second curve.</param>
    /// <param name="constraintB">Tangent constraint at the second curve.</param>
    /// <param name="lengthTolerance">Length tolerance.</param>
    /// <param name="angleTolerance">Angle tolerance.</param>
    /// <param name="token">Cancellation token.</param>
    /// <param name="tag">Optional user data.</param>
    public TangentSystem(ICurve curveA,
                         TangentConstraint constraintA,
                         ICurve curveB,
                         TangentConstraint constraintB,
                         double lengthTolerance,
                         double angleTolerance,
                         CancellationToken token,
                         object tag = null)
    {
        // Only the first curve is checked; constraints and tolerances are stored as given.
        this.CurveA = curveA ?? throw new ArgumentNullException(nameof(curveA));
        this.CurveB = curveB;
        this.ConstraintA = constraintA;
        this.ConstraintB = constraintB;

        this.LengthTolerance = lengthTolerance;
        this.AngleTolerance = angleTolerance;

        this.Token = token;
        this.Tag = tag;
    }
    #endregion Constructors

    /// <summary>
    /// Returns the angle in radians between CurveA's tangent at t and direction. Along and Against
    /// compare with the tangent or its reverse, giving 0 to π; any other constraint folds the angle
    /// so either orientation counts, giving 0 to π/2, e.g. 170° becomes 10°.
    /// </summary>
    public double ErrorAtA(double t, Vector3d direction)
    { 
        Vector3d directionA = CurveA.TangentAt(t);
        switch (ConstraintA)
        {
            case TangentConstraint.Along:
                return Vector3d.VectorAngle(directionA, direction);
            case TangentConstraint.Against:
                return Vector3d.VectorAngle(-directionA, direction);
            default:
                {
                    double angle = Vector3d.VectorAngle(directionA, direction);
                    return angle <= 0.5 * Math.PI ? angle : Math.PI - angle;
                }
        }
    }

    /// <summary>
    /// Same measure for CurveB; without a second curve the error is positive infinity, which loses
    /// every less-than comparison.
    /// </summary>
    public double ErrorAtB(double t, Vector3d direction)
    {
        if (CurveB is null)
            return double.PositiveInfinity;

        Vector3d directionB = CurveB.TangentAt(t);
        switch (ConstraintB)
        {
            case TangentConstraint.Along:
                return Vector3d.VectorAngle(directionB, direction);
            case TangentConstraint.Against:
                return Vector3d.VectorAngle(-directionB, direction);
            default:
                {
                    double angle = Vector3d.VectorAngle(directionB, direction);
                    return angle <= 0.5 * Math.PI ? angle : Math.PI - angle;
                }
        }
    }

    /// <summary>
    /// Brackets the single sample with the smallest error, yielding the interval between the A
    /// parameters of its neighbours clamped at the ends, or nothing when no error is below
    /// infinity. Ties keep the earliest index. E.g. lowest at index 3 yields [A of 2, A of 4];
    /// lowest at index 0 yields [A of 0, A of 1].
    /// </summary>
    static IEnumerable<Interval> Minimum<T>(T[] array) where T : TangentCurve
    {
        int index = -1;
        double min = double.PositiveInfinity;
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i].Error < min)
            {
                min = array[i].Error;
                index = i;
            }
        }

        if (index < 0)
            yield break;

        int l = Math.Max(index - 1, 0);
        int r = Math.Min(index + 1, array.Length - 1);

        Interval fixRange = new Interval(array[l].A, array[r].A);
        yield return fixRange;
    }

    /// <summary>
    /// Yields one such bracket for every sample that no direct neighbour beats, so separate minima
    /// along the curve each get their own refinement; equal neighbours on a plateau each count.
    /// </summary>
    static IEnumerable<Interval> Minima<T>(T[] array) where T : TangentCurve
    {
        var basic = new ArrayWrapper<T>() { array = array };
        for (int i = 0; i < array.Length; i++)
        {
            if (!IsLocalMinimum(i, ref basic))
                continue;

            int l = Math.Max(i - 1, 0);
            int r = Math.Min(i + 1, array.Length - 1);

            Interval fixRange = new Interval(array[l].A, array[r].A);
            yield return fixRange;
        }
    }

    /// <summary>
    /// Grid form of Minimum: finds the lowest-error cell and returns the A range of rows l..r and
    /// the B range of columns d..u around it. It reads A from column 0 and B from row 0, which
    /// relies on every cell of a row sharing one A and every cell of a column sharing one B.
    /// </summary>
    static IEnumerable<(Interval A, Interval B)> Minimum<T>(T[,] grid) where T : TangentCurve
    {
        int w = grid.GetLength(0);
        int h = grid.GetLength(1);

        int index_i = -1;
        int index_j = -1;
        double min = double.PositiveInfinity;
        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                if (grid[i, j].Error < min)
                {
                    min = grid[i, j].Error;
                    index_i = i;
                    index_j = j;
                }
            }
        }

        if (index_i < 0 || index_j < 0)
            yield break;

        int l = Math.Max(index_i - 1, 0);
        int r = Math.Min(index_i + 1, w - 1);
        int d = Math.Max(index_j - 1, 0);
        int u = Math.Min(index_j + 1, h - 1);

        Interval fixRangeA = new Interval(grid[l, 0].A, grid[r, 0].A);
        Interval fixRangeB = new Interval(grid[0, d].B, grid[0, u].B);
        yield return (fixRangeA, fixRangeB);
    }

    /// <summary>
    /// Yields a bracket pair for every cell that none of its up to eight neighbours beats with a
    /// strictly smaller error.
    /// </summary>
    static IEnumerable<(Interval A, Interval B)> Minima<T>(T[,] grid) where T : TangentCurve
    {
        var basic = new GridWrapper<T>() { grid = grid, w = grid.GetLength(0), h = grid.GetLength(1) };
        for (int i = 0; i < basic.w; i++)
        {
            for (int j = 0; j < basic.h; j++)
            {
                if (!IsLocalMinimum(i, j, ref basic))
                    continue;

                int l = Math.Max(i - 1, 0);
                int r = Math.Min(i + 1, basic.w - 1);
                int d = Math.Max(j - 1, 0);
                int u = Math.Min(j + 1, basic.h - 1);

                Interval fixRangeA = new Interval(grid[l, 0].A, grid[r, 0].A);
                Interval fixRangeB = new Interval(grid[0, d].B, grid[0, u].B);
                yield return (fixRangeA, fixRangeB);
            }
        }
    }

    /// <summary>
    /// Builds coarse sample parameters: each span contributes density evenly spaced fractions 0,
    /// 1/density … (density-1)/density, and the domain end is added once. With the default 12 and a
    /// three-span curve that is 37 parameters.
    /// </summary>
    static double[] SpanParameters(ICurve curve, int density = -1)
    {
        if (density <= 0)
            density = 12;

        var spans = curve.Spans;
        double iDensity = 1.0 / density;

        var array = new List<double>(spans.Length * density);

        for(int i = 0; i < spans.Length; i++)
        { 
            for (int j = 0; j < density; j++)
                array.Add(spans[i].ParameterAt(j * iDensity));
        }

        array.Add(curve.Domain.T1);

        return array.ToArray();
    }

    /// <summary>
    /// Calls the factory once per parameter in order, so result[i] matches tA[i].
    /// </summary>
    T[] SampleArray<T>(double[] tA, Func<TangentSystem, double, T> CreateT) where T : TangentCurve
    {
        var result = new T[tA.Length];
        for (int i = 0; i < tA.Length; i++)
            result[i] = CreateT(this, tA[i]);
        return result;
    }
    /// <summary>
    /// Row i holds tA[i] and column j holds tB[j]; the cost is tA.Length × tB.Length factory calls,
    /// e.g. 37 × 37 = 1369 for two three-span curves at the default density.
    /// </summary>
    T[,] SampleGrid<T>(double[] tA, double[] tB, Func<TangentSystem, double, double, T> CreateT) where T : TangentCurve
    {
        var result = new T[tA.Length, tB.Length];
        for (int i = 0; i < tA.Length; i++)
        {
            for (int j = 0; j < tB.Length; j++)
            {
                var local = CreateT(this, tA[i], tB[j]);
                result[i, j] = local;
            }
        }
        return result;
    }

    /// <summary>
    /// Removes pairs that IsCoincident reports as equal or nested. For equal tangents the lower
    /// error survives, the later item on a tie; on ASubsetOfB the item at i goes, on BSubsetOfA the
    /// item at j goes.
    /// </summary>
    void CullInteriorDuplicates<T>(List<T> tangents) where T : TangentCurve
    {
        if ((tangents.Count < 2))
            return;

        for(int i = 1; i < tangents.Count; i++)
        {
            for(int j = 0; j < i; j++)
            {
                var tangentI = tangents[i];
                var tangentJ = tangents[j];

                var dupe = tangentI.IsCoincident(tangentJ, LengthTolerance);
                if (dupe == TangentCoincidence.Equal)
                {
                    if (tangentI.Error <= tangentJ.Error)
                    {
                        // Removing j shifts item i down one slot, so i is decremented to keep
                        // pointing at it, and j is decremented so the item that slid into slot j
                        // is compared next.
                        tangents.RemoveAt(j);
                        i--;
                        j--;
                        continue;
                    }
                    else
                    {
                        // With i-- and break, the outer loop's i++ revisits slot i, which now
                        // holds the next item.
                        tangents.RemoveAt(i);
                        i--;
                        break;
                    }
                }
                else if (dupe == TangentCoincidence.ASubsetOfB)
                {
                    tangents.RemoveAt(i);
                    i--;
                    break;
                }
                else if (dupe == TangentCoincidence.BSubsetOfA)
                {
                    // Same index bookkeeping as the Equal case; the inner loop then carries on
                    // with j++.
                    tangents.RemoveAt(j);
                    i--;
                    j--;
                }
            }
        }
    }
    /// <summary>
    /// Only applies to a closed CurveA, whose domain start and end meet; it compares just the first
    /// and last items of the sorted list, with the same keep/remove rules as
    /// CullInteriorDuplicates.
    /// </summary>
    void CullSeamDuplicates<T>(List<T> tangents) where T : TangentCurve
    {
        if (tangents.Count < 2)
            return;

        if (CurveA.Closed)
        {
            int end = tangents.Count - 1;

            var tangentI = tangents[0];
            var tangentJ = tangents[end];


            var dupe = tangentI.IsCoincident(tangentJ, LengthTolerance);
            if (dupe == TangentCoincidence.Equal)
            {
                if (tangentI.Error <= tangentJ.Error)
                {
                    tangents.RemoveAt(end);
                    return;
                }
                else
                {
                    tangents.RemoveAt(0);
                    return;
                }
            }
            else if (dupe == TangentCoincidence.ASubsetOfB)
            {
                tangents.RemoveAt(0);
                return;
            }
            else if (dupe == TangentCoincidence.BSubsetOfA)
            {
                tangents.RemoveAt(end);
            }
        }
    }

    /// <summary>
    /// Find all tangents and relative minima.
    /// </summary>
    public T[] FindAll<T>(Func<TangentSystem, double, T> createT) where T : TangentCurve
    {
        // Coarse pass over all of CurveA; each local minimum of the sampled error becomes a
        // bracket for refinement.
        var parameters = SpanParameters(CurveA);
        var output = SampleArray(parameters, createT);

        var tangents = new List<T>();
        foreach (var range in Minima(output))
        {
            // Seed built from a NaN parameter; FindAllRecursive replaces it with any sample that
            // meets AngleTolerance and has a lower error, and the IsValid check below decides
            // whether an unreplaced seed is dropped.
            var tangent = createT(this, double.NaN);
            bool unwind = false;
            FindAllRecursive(range, 0, createT, ref tangent, ref unwind);

            if (!tangent.IsValid)
                continue;

            if (tangent.Length < LengthTolerance)
                continue;

            // When TrimAwayOverlap does not return a T the candidate is dropped, as it is when the
            // trimmed length is not above LengthTolerance.
            if (tangent.TrimAwayOverlap(this) is T trimmed)
            {
                tangent = trimmed;
                if (tangent.Length > LengthTolerance)
                    tangents.Add(tangent);
            }
        }

        if ((tangents.Count >= 2))
        {
            // Sorting has to come first because the seam check looks only at the first and last
            // items; the culls then run interior, near, seam.
            tangents.Sort();

            CullInteriorDuplicates(tangents);
            CullNearDuplicates(tangents, createT);
            CullSeamDuplicates(tangents);
        }

        return tangents.ToArray();
    }

    /// <summary>
    /// Refines one bracket on CurveA. It stops on brackets under a tenth of LengthTolerance,
    /// resamples the bracket, keeps the best acceptable sample in best, prunes brackets whose
    /// errors cannot reach the acceptance radius, and otherwise recurses around the lowest sample
    /// up to depth 12. Setting unwind ends the search for this seed at every level.
    /// </summary>
    void FindAllRecursive<T>(Interval rangeA, int depth, Func<TangentSystem, double, T> createT, ref T best, ref bool unwind) where T : TangentCurve
    {
        Token.ThrowIfCancellationRequested();

        Point3d pointA = CurveA.PointAt(rangeA.T0);
        Point3d pointB = CurveA.PointAt(rangeA.T1);

        if (!pointA.IsValid || !pointB.IsValid)
            return;

        // A collapsed bracket cannot be narrowed further; unwinding also stops parent and sibling
        // levels.
        if (pointA.EpsilonEquals(pointB, 1.0e-8))
        {
            unwind = true;
            return;
        }
        const double trackLimit = 0.1;
        double local = LengthTolerance * trackLimit;

        if (pointA.EpsilonEquals(pointB, local))
        {
            unwind = true;
            return;
        }

        // The bracket is resampled from T0 to T1 so errors are measured at a finer spacing.
        double[] parameters = rangeA.T0.ArrayTo(rangeA.T1, 7);
            
        var output = SampleArray(parameters, createT);

        // min and max start from the first sample even if it is invalid, then take in the valid
        // samples.
        double min = output[0].Error;
        double max = min;
        for (int i = 0; i < output.Length; i++)
        {
            Token.ThrowIfCancellationRequested();
            var tangent = output[i];
            if (tangent.IsValid)
            {
                if (tangent.Error <= AngleTolerance && tangent.Error < best.Error)
                {
                    best = tangent;
                    // A best tangent shorter than half of LengthTolerance ends the search for this
                    // bracket; FindAll then discards it, since its length is below
                    // LengthTolerance.
                    if (best.Length < 0.5 * LengthTolerance)
                    {
                        unwind = true;
                        return;
                    }
                }

                min = Math.Min(min, tangent.Error);
                max = Math.Max(max, tangent.Error);
            }
        }

        // The error still worth chasing: AngleTolerance, or the best error found so far if that is
        // smaller.
        double radius = AngleTolerance;

        if (best.IsValid)
            radius = Math.Min(radius, best.Error);

        // The bracket is abandoned when its lowest error exceeds radius plus five times the spread
        // of its errors. Example: radius 0.01 with errors 0.30 to 0.32 gives 0.11 < 0.30, so it
        // stops; errors 0.05 to 0.20 give 0.76, so it continues.
        double rSpread = max - min;
        double rMin = radius + 5.0 * rSpread;

        if (rMin < min)
            return;

        // Caps recursion at 12 levels regardless of convergence.
        const int maxDepth = 12;

        if (depth < maxDepth)
        {
            foreach (var fixRange in Minimum(output))
            {
                FindAllRecursive(fixRange, depth + 1, createT, ref best, ref unwind);

                if (unwind)
                    return;
            }
        }
    }

    /// <summary>
    /// Drops tangents that are not local minima against a neighbouring tangent. Errors below 1e-6
    /// are kept untested; others are checked against the previous item and, if that passes, the
    /// next.
    /// </summary>
    void CullNearDuplicates<T>(List<T> tangents, Func<TangentSystem, double, T> createT) where T : TangentCurve
    { 
        if (tangents.Count < 2)
            return;

        for (int i = 0; i < tangents.Count; i++)
        { 
            var curveI = tangents[i];
            if (curveI.Error < 1e-6)
                continue;

            if (i - 1 >= 0 && !IsLocalMinimum(curveI, tangents[i - 1], createT))
                tangents.RemoveAt(i);
            else if (i + 1 < tangents.Count && !IsLocalMinimum(curveI, tangents[i + 1], createT))
                tangents.RemoveAt(i);
        }
    }
    /// <summary>
    /// True when local is no worse than other. Otherwise it samples seven parameters between
    /// local.A and other.A at eighths (1/8 gives 0.875·local.A + 0.125·other.A) and returns true
    /// once one has a higher error than local, meaning a ridge separates them; if the error never
    /// rises, it returns false.
    /// </summary>
    bool IsLocalMinimum<T>(T local, T other, Func<TangentSystem, double, T> createT) where T : TangentCurve
    { 
        if (local.Error <= other.Error)
            return true;

        int limit = 8;

        for (int i = 1; i < limit; i++)
        { 
            double frac = i / (double)limit;
            double t_local = (1.0 - frac) * local.A + frac * other.A;

            var tangent_local = createT(this, t_local);
            if (tangent_local.Error > local.Error)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Find all tangents and relative minima.
    /// </summary>
    public T[] FindAll<T>(Func<TangentSystem, double, double, T> createT) where T : TangentCurve
    {
        // SpanParameters reads CurveB's spans, so this path needs a second curve.
        var parametersA = SpanParameters(CurveA);
        var parametersB = SpanParameters(CurveB);

        var output = SampleGrid(parametersA, parametersB, createT);

        var tangents = new List<T>();
        // Each bracket is a pair of parameter ranges, one per curve, refined together.
        foreach ((var rangeA, var rangeB) in Minima(output))
        {
            var tangent = createT(this, double.NaN, double.NaN);
            bool unwind = false;
            FindAllRecursive(rangeA, rangeB, 0, createT, ref tangent, ref unwind);

            if (!tangent.IsValid)
                continue;

            if (tangent.Length < LengthTolerance)
                continue;

            if (tangent.TrimAwayOverlap(this) is T trimmed)
            {
                tangent = trimmed;
                if (tangent.Length > LengthTolerance)
                    tangents.Add(tangent);
            }
        }

        if ((tangents.Count >= 2))
        {
            tangents.Sort();

            CullInteriorDuplicates(tangents);
            CullNearDuplicates(tangents, createT);
            CullSeamDuplicates(tangents);
        }

        return tangents.ToArray();
    }
    /// <summary>
    /// Same refinement as the single-curve version, over a rectangle of parameters on both curves
    /// resampled as a grid.
    /// </summary>
    void FindAllRecursive<T>(Interval rangeA, Interval rangeB, int depth, Func<TangentSystem, double, double, T> createT, ref T best, ref bool unwind) where T : TangentCurve
    {
        Token.ThrowIfCancellationRequested();

        Point3d pointA0 = CurveA.PointAt(rangeA.T0);
        Point3d pointA1 = CurveA.PointAt(rangeA.T1);
        Point3d pointB0 = CurveB.PointAt(rangeB.T0);
        Point3d pointB1 = CurveB.PointAt(rangeB.T1);

        if (!pointA0.IsValid || !pointA1.IsValid || !pointB0.IsValid || !pointB1.IsValid)
            return;

        // Unwinds if either bracket collapses on its own curve.
        if (pointA0.EpsilonEquals(pointA1, 1.0e-8) || pointB0.EpsilonEquals(pointB1, 1.0e-8))
        {
            unwind = true;
            return;
        }

        const double trackLimit = 0.1;
        double local = LengthTolerance * trackLimit;
        // Unwinds when both ends of the A bracket lie within a tenth of LengthTolerance of ends of
        // the B bracket, i.e. the two brackets sit on top of each other in space.
        if (pointA0.EpsilonEquals(pointB0, local) || pointA0.EpsilonEquals(pointB1, local))
        {
            if (pointA1.EpsilonEquals(pointB0, local) || pointA1.EpsilonEquals(pointB1, local))
            {
                unwind = true;
                return;
            }
        }

        // Both brackets are resampled and the factory is called for every combination.
        double[] parametersA = rangeA.T0.ArrayTo(rangeA.T1, 5);
        double[] parametersB = rangeB.T0.ArrayTo(rangeB.T1, 5);
        var output = SampleGrid(parametersA, parametersB, createT);

        double min = output[0, 0].Error; double max = min;
        for (int i = 0; i < output.GetLength(0); i++)
        {
            for (int j = 0; j < output.GetLength(1); j++)
            {
                Token.ThrowIfCancellationRequested();
                var tangent = output[i, j];
                if (tangent.IsValid)
                {
                    if (tangent.Error <= AngleTolerance && tangent.Error < best.Error)
                    {
                        best = tangent;
                        if (best.Length < 0.5 * LengthTolerance)
                        {
                            unwind = true;
                            return;
                        }
                    }

                    min = Math.Min(min, tangent.Error);
                    max = Math.Max(max, tangent.Error);
                }
            }
        }

        double radius = AngleTolerance;

        if (best.IsValid)
            radius = Math.Min(radius, best.Error);

        double rSpread = max - min;
        double rMin = radius + 5.0 * rSpread;

        if (rMin < min)
            return;

        const int maxDepth = 12;

        if (depth < maxDepth)
        {
            // On a grid Minimum yields at most one bracket pair, around the lowest cell.
            foreach ((var fixRangeA, var fixRangeB) in Minimum(output))
            {
                FindAllRecursive(fixRangeA, fixRangeB, depth + 1, createT, ref best, ref unwind);

                if (unwind)
                    return;
            }
        }
    }

    /// <summary>
    /// Two-parameter form of CullNearDuplicates with the same keep/remove rules.
    /// </summary>
    void CullNearDuplicates<T>(List<T> tangents, Func<TangentSystem, double, double, T> createT) where T : TangentCurve
    { 
        if (tangents.Count < 2)
            return;

        for (int i = 0; i < tangents.Count; i++)
        { 
            var curveI = tangents[i];
            if (curveI.Error < 1e-6)
                continue;

            if (i - 1 >= 0 && !IsLocalMinimum(curveI, tangents[i - 1], createT))
                tangents.RemoveAt(i);
            else if (i + 1 < tangents.Count && !IsLocalMinimum(curveI, tangents[i + 1], createT))
                tangents.RemoveAt(i);
        }
    }
    /// <summary>
    /// Same test, but both parameters are interpolated together, so the samples follow the straight
    /// path in (A, B) parameter space between the two tangents.
    /// </summary>
    bool IsLocalMinimum<T>(T local, T other, Func<TangentSystem, double, double, T> createT) where T : TangentCurve
    { 
        if (local.Error <= other.Error)
            return true;

        int limit = 8;

        for (int i = 1; i < limit; i++)
        { 
            double frac = i / (double)limit;
            double t_local = (1.0 - frac) * local.A + frac * other.A;
            double s_local = (1.0 - frac) * local.B + frac * other.B;

            var tangent_local = createT(this, t_local, s_local);
            if (tangent_local.Error > local.Error)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Readonly struct passed by ref, so IsLocalMinimum reads the array without copying the
    /// wrapper.
    /// </summary>
    private readonly struct ArrayWrapper<T>
    {
        public T[] array { get; init; }
    }

    /// <summary>
    /// Compares sample i with i-1 and i+1 clipped to the array; the loop also visits i itself,
    /// which is never strictly smaller. Equal errors do not disqualify, e.g. errors 0.2, 0.2, 0.3
    /// make both index 0 and index 1 minima.
    /// </summary>
    private static bool IsLocalMinimum<T>(int i, ref ArrayWrapper<T> a) where T : TangentCurve
    {
        double lerr = a.array[i].Error;
        var range = new Interval(Math.Max(i - 1, 0), Math.Min(i + 2, a.array.Length));
        for (int u = (int)range.T0; u < (int)range.T1; u++)
        {
            double rerr = a.array[u].Error;
            if (rerr < lerr)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Holds the grid plus its dimensions, so the neighbourhood bounds need no GetLength calls.
    /// </summary>
    private readonly struct GridWrapper<T>
    {
        public T[,] grid { get; init; }
        public int w { get; init; }
        public int h { get; init; }
    }

    /// <summary>
    /// Checks the 3×3 neighbourhood of (i, j), clipped at the edges and skipping the cell itself;
    /// the cell is a minimum if no neighbour is strictly smaller, so a corner cell has only three
    /// neighbours to beat.
    /// </summary>
    private static bool IsLocalMinimum<T>(int i, int j, ref GridWrapper<T> a) where T : TangentCurve
    { 
        double lerr = a.grid[i, j].Error;
        var range_i = new Interval(Math.Max(i - 1, 0), Math.Min(i + 2, a.w));
        var range_j = new Interval(Math.Max(j - 1, 0), Math.Min(j + 2, a.h));
        for (int u = (int)range_i.T0; u < (int)range_i.T1; u++)
        {
            for (int v = (int)range_j.T0; v < (int)range_j.T1; v++)
            {
                if (u == i && v == j)
                    continue;
                double rerr = a.grid[u, v].Error;
                if (rerr < lerr)
                    return false;
            }
        }
        return true;
    }
}
