using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Grasshopper.Extensions
{
    /// <summary>
    /// Provides additional functionality to the <see cref="Interval"/> class.
    /// </summary>
    public static class IntervalExtensionMethods
    {
        /// <summary>
        /// Splits the <see cref="Interval"/> into a series of contiguous sub-intervals at each of
        /// the specified <paramref name="parameters"/>. The <paramref name="parameters"/> do not
        /// need to be sorted beforehand, as such sorting will take place. If the specified
        /// <paramref name="parameters"/> are outside the domain of the <see cref="Interval"/>,
        /// they will be ignored.
        /// </summary>
        /// <param name="interval">The interval to split.</param>
        /// <param name="parameters">The parameters to split the interval at.</param>
        /// <returns>An array of intervals.</returns>
        public static Interval[] Split(this Interval interval, double[] parameters)
        {
            // If there are no splitters, do not perform the expensive operation.
            if (parameters == null || parameters.Length == 0)
                return new[] { interval };

            // If interval is singular, then there are no possible results.
            if (interval.IsSingleton)
                return new[] { interval };

            // Boundaries are built on Min to Max, then reversed for decreasing intervals so the
            // pieces run in the original direction.
            var boundareis = FindBoundaries(interval.Min, interval.Max, parameters);
            if (interval.IsDecreasing)
                Array.Reverse(boundareis);

            var intervals = new Interval[boundareis.Length - 1];
            for (var i = 0; i < boundareis.Length - 1; i++)
                intervals[i] = new Interval(boundareis[i], boundareis[i + 1]);
            return intervals;
        }
        // Finds upwards ascending, unique boundaries in the interval.
        private static double[] FindBoundaries(double min, double max, double[] parameters)
        {
            // Room for every parameter plus both ends; the array is trimmed once it is known how
            // many fall strictly inside.
            var results = new double[parameters.Length + 2];

            // Copy over all boundaries that are in range.
            results[0] = min;
            var index = 1;
            for (var i = 0; i < parameters.Length; i++)
            {
                double parameter = parameters[i];
                // Parameters equal to an end, outside the range, or NaN fail this test and are
                // dropped, so no piece has zero length at an end.
                if (parameter > min && parameter < max)
                    results[index++] = parameter;
            }
            results[index++] = max;
            Array.Resize(ref results, index);
            Array.Sort(results, 0, index);

            // Filter out duplicates.
            index = 0;
            // In-place removal of duplicates over the sorted array: {0,2,2,5} becomes {0,2,5}.
            for (var i = 1; i < results.Length; i++)
            {
                if (!results[i].Equals(results[index]))
                    index++;
                results[index] = results[i];
            }
            Array.Resize(ref results, index + 1);

            return results.Length == 2 ? new[] { min, max } : results;
        }

        /// <summary>
        /// Cuts (splits) an <see cref="Interval"/> at each overlap with a
        /// list of <paramref name="splitters"/> <see cref="Interval"/>s.
        /// </summary>
        /// <param name="interval">The <see cref="Interval"/> to cut.</param>
        /// <param name="splitters">The dividing <see cref="Interval"/>s.</param>
        /// <returns>An array of intervals representing the available space in <paramref name="interval"/>.</returns>
        public static Interval[] Cut(this Interval interval, Interval[] splitters)
        {
            // If there are no splitters, do not perform the expensive operation.
            if (splitters == null || splitters.Length == 0)
                return new[] { interval };

            // Remove all splitters that are out of range.
            splitters = ValidateIntervals(interval, splitters);
            if (splitters.Length == 0)
                return new[] { interval };

            // From here on, everything is guaranteed to be increasing.
            var incr = interval;
            // The splitters were already made increasing in ValidateIntervals, so all comparisons
            // below assume T0 <= T1.
            incr.MakeIncreasing();

            var unprocessed = new List<Interval>(splitters.Length + 1) { incr };

            foreach (var split in splitters)
            {
                // If splitter falls out of range, ignore it.
                if (split.T1 <= unprocessed[0].T0) continue;
                if (split.T0 >= unprocessed.Last().T1) continue;

                // Atleast one part of the interval needs to be split.
                var processed = new List<Interval>(unprocessed.Count);
                for (var i = 0; i < unprocessed.Count; i++)
                    CutInterval(unprocessed[i], split, processed);

                unprocessed = processed;
                // Once every piece is covered, nothing can come back, so the loop stops early.
                if (unprocessed.Count == 0)
                    return new Interval[0];
            }

            var result = unprocessed.ToArray();
            if (interval.IsDecreasing)
                FlipIntervals(result);

            return result;
        }
        /// <summary>
        /// Drops splitters that are invalid, have zero length, or only touch the interval at an
        /// end; the result may be empty.
        /// </summary>
        private static Interval[] ValidateIntervals(Interval interval, Interval[] intervals)
        {
            var results = new Interval[intervals.Length];
            var min = interval.Min;
            var max = interval.Max;

            var index = 0;
            for (var i = 0; i < intervals.Length; i++)
            {
                var split = intervals[i];
                if (!split.IsValid) continue;
                if (split.IsSingleton) continue;
                if (split.Max <= min) continue;
                if (split.Min >= max) continue;
                split.MakeIncreasing();
                results[index++] = split;
            }
            Array.Resize(ref results, index);
            return results;
        }
        private static void CutInterval(Interval interval, Interval cutter, List<Interval> remainder)
        {
            // Only touching at the start, or lying fully before, leaves the piece whole.
            if (cutter.T1 <= interval.T0)
            {
                remainder.Add(interval);
                return;
            }

            // Early out in case the intervals don't overlap.
            if (cutter.T0 >= interval.T1)
            {
                remainder.Add(interval);
                return;
            }

            // If cutter encompsses the entire interval, drop the interval.
            if (cutter.T0 <= interval.T0 && cutter.T1 >= interval.T1)
                return;

            // From here on, atleast one interval will have to be appended.

            // If cutter starts past interval start, atleast two segments will result.
            // Since cutter can not encompass interval (see above check), any remaining segment
            // will need to be appended regardless.
            if (cutter.T0 > interval.T0)
            {
                // Cutting [0,10] with [3,5] keeps [0,3] and [5,10], in ascending order.
                remainder.Add(new Interval(interval.T0, cutter.T0));
                if (cutter.T1 < interval.T1)
                    remainder.Add(new Interval(cutter.T1, interval.T1));
                return;
            }

            // Atleast one segment will remain, because interval could stick out past the end.
            if (cutter.T1 < interval.T1)
                remainder.Add(new Interval(cutter.T1, interval.T1));
        }
        /// <summary>
        /// Reverses both the order of the pieces and each piece's direction, so the result matches
        /// a decreasing source interval.
        /// </summary>
        private static void FlipIntervals(Interval[] intervals)
        {
            Array.Reverse(intervals);
            for (var i = 0; i < intervals.Length; i++)
            {
                var interval = intervals[i];
                interval = new Interval(interval.T1, interval.T0);
                intervals[i] = interval;
            }
        }

        /// <summary>
        /// Shrinks an interval by moving both of its ends inwards by <paramref name="amount"/>.
        /// Each end moves by at least the smallest representable step. If the interval is
        /// decreasing, the result is decreasing as well.
        /// </summary>
        /// <param name="interval">The interval to shrink.</param>
        /// <param name="amount">The amount of units to move each end inwards by.</param>
        /// <returns>A new <see cref="Interval"/> instance.</returns>
        public static Interval Shrink(this Interval interval, double amount)
        {
            var t0 = interval.Min;
            var t1 = interval.Max;

            // Next and Prev force movement of at least one representable step even for a zero or
            // negative amount. Too large an amount can push m0 past m1 and invert the result.
            var m0 = Math.Max(t0 + amount, t0.Next());
            var m1 = Math.Min(t1 - amount, t1.Prev());

            // If interval is descreasing, return inverted interval.
            if (interval.IsDecreasing)
                return new Interval(m1, m0);

            // Return increasing interval.
            return new Interval(m0, m1);
        }

        public static Interval Scale(this Interval interval, double origin, double factor)
        {
            // Each end is scaled about origin on its own, so direction is kept for positive
            // factors and flips for negative ones: [2,4] about 1 by 2 gives [3,7].
            var t0 = origin + (interval.T0 - origin) * factor;
            var t1 = origin + (interval.T1 - origin) * factor;
            return new Interval(t0, t1);
        }

        #region Datetime helpers
        // These really don't belong here, but there's no other good location for these methods.

        private static readonly DateTime MinimumDateTime = new DateTime(1900, 01, 01);
        private static readonly DateTime MaximumDateTime = new DateTime(3000, 01, 01);
        private static readonly DateTime OriginDateTime = new DateTime(2000, 01, 01);

        /// <summary>
        /// Converts a <see cref="DateTime"/> structure to the equivalent number of seconds since 2000-01-01.
        /// </summary>
        public static double DateTimeToSeconds(DateTime time, out string message)
        {
            if (time < MinimumDateTime)
            {
                message = "Only dates from " + MinimumDateTime.ToLongDateString() + " onwards are supported.";
                // Out-of-range dates map to infinities, which SecondsToDateTime turns back into
                // the matching limit.
                return double.NegativeInfinity;
            }
            if (time > MaximumDateTime)
            {
                message = "Only dates up to " + MaximumDateTime.ToLongDateString() + " are supported.";
                return double.PositiveInfinity;
            }
            message = null;
            return (time - OriginDateTime).TotalSeconds;
        }
        /// <summary>
        /// Converts a number of seconds since 2000-01-01 to the equivalent <see cref="DateTime"/> structure.
        /// </summary>
        public static DateTime SecondsToDateTime(double seconds, out string message)
        {
            // Infinities are handled first because TimeSpan.FromSeconds throws on them.
            if (double.IsNegativeInfinity(seconds))
            {
                message = "Lowest allowed date is implied: '" + MinimumDateTime.ToLongDateString() + "'";
                return MinimumDateTime;
            }
            if (double.IsPositiveInfinity(seconds))
            {
                message = "Highest allowed date is implied: '" + MaximumDateTime.ToLongDateString() + "'";
                return MaximumDateTime;
            }
            message = null;

            // Finite values too large for a TimeSpan throw here, before the range clamp below can
            // run.
            var time = TimeSpan.FromSeconds(seconds);
            var result = OriginDateTime + time;
            if (result < MinimumDateTime)
            {
                message = "Second count exceeds the valid range.";
                result = MinimumDateTime;
            }
            // The upper check uses >= so that the maximum itself also sets a message.
            if (result >= MaximumDateTime)
            {
                message = "Second count exceeds the valid range.";
                result = MaximumDateTime;
            }
            return result;
        }
        #endregion
    }
}
