using System;
using System.Collections.Generic;
using System.Numerics;
using Grasshopper.Parameters.Standard;

namespace Grasshopper.Extensions
{
    /// <summary>
    /// Provides extensions methods for mathematical functions on <see cref="int"/>.
    /// </summary>
    public static class IntegerExtensionMethods
    {
        #region Single number operations
        /// <summary>
        /// Returns half of the specified integer.
        /// </summary>
        public static int Half(this int integer)
        {
            // Math.Round uses banker's rounding by default, so halves land on the even neighbour:
            // 5 gives 2, 7 gives 4, and -3 gives -2.
            return (int)Math.Round(0.5 * integer);
        }
        public static int Map(this IndexModifier map, int index, int length)
        {
            // An empty or negative length has no valid index to map to, so the index comes back
            // unchanged whatever the modifier is.
            if (length <= 0)
                return index;

            // In-range indices always pass through unchanged, and only out-of-range ones go to the
            // modifier.
            if (index < 0 || index >= length)
            {
                switch (map)
                {
                    case IndexModifier.None:
                        return index;

                    case IndexModifier.Clip:
                        return  Maths.Clip(index, 0, length - 1);

                    case IndexModifier.Wrap:
                        // The upper bound here is length, unlike the inclusive length - 1 that
                        // Clip and Ping use.
                        return Maths.Wrap(index, 0, length);

                    case IndexModifier.Ping:
                        return Maths.Ping(index, 0, length - 1);
                }
            }

            return index;
        }
        /// <summary>
        /// Returns the specified integer clipped to the range from zero to the specified upper limit.
        /// </summary>
        /// <param name="integer">The integer to clip.</param>
        /// <param name="upperLimit">The upper limit.</param>
        /// <returns>Zero when <paramref name="integer"/> is negative;
        /// <paramref name="upperLimit"/> when <paramref name="integer"/> > <paramref name="upperLimit"/>.
        /// Otherwise, <paramref name="integer"/>.
        /// </returns>
        public static int Clip(this int integer, int upperLimit)
        {
          return Clip(integer, 0, upperLimit);
        }
        /// <summary>
        /// Returns the specified integer, if its value is in the specified range;
        /// otherwise, it returns the limit in the range that's closest to the integer.
        /// </summary>
        /// <param name="integer">The integer to clip.</param>
        /// <param name="lowerLimit">The lower limit.</param>
        /// <param name="upperLimit">The upper limit.</param>
        /// <returns><paramref name="lowerLimit"/> when <paramref name="integer"/> < <paramref name="lowerLimit"/>;
        /// <paramref name="upperLimit"/> when <paramref name="integer"/> > <paramref name="upperLimit"/>;
        /// otherwise, <paramref name="integer"/>.
        /// </returns>
        public static int Clip(this int integer, int lowerLimit, int upperLimit)
        {
            // If lowerLimit exceeds upperLimit, Min runs last and so upperLimit wins.
            return Math.Min(upperLimit, Math.Max(integer, lowerLimit));
        }
        /// <summary>
        /// Returns the specified integer clipped to the range from zero to the specified upper limit.
        /// </summary>
        /// <param name="integer">The integer to clip.</param>
        /// <param name="upperLimit">The upper limit.</param>
        /// <returns>Zero when <paramref name="integer"/> is negative;
        /// <paramref name="upperLimit"/> when <paramref name="integer"/> > <paramref name="upperLimit"/>.
        /// Otherwise, <paramref name="integer"/>.
        /// </returns>
        public static long Clip(this long integer, long upperLimit)
        {
          return Clip(integer, 0, upperLimit);
        }
        /// <summary>
        /// Returns the specified integer, if its value is in the specified range;
        /// otherwise, it returns the limit in the range that's closest to the integer.
        /// </summary>
        /// <param name="integer">The integer to clip.</param>
        /// <param name="lowerLimit">The lower limit.</param>
        /// <param name="upperLimit">The upper limit.</param>
        /// <returns><paramref name="lowerLimit"/> when <paramref name="integer"/> < <paramref name="lowerLimit"/>;
        /// <paramref name="upperLimit"/> when <paramref name="integer"/> > <paramref name="upperLimit"/>;
        /// otherwise, <paramref name="integer"/>.
        /// </returns>
        public static long Clip(this long integer, long lowerLimit, long upperLimit)
        {
            return Math.Min(upperLimit, Math.Max(integer, lowerLimit));
        }
        #endregion

        #region Integer sequences
        /// <summary>
        /// Creates an array containing all integers in the specified range.
        /// The range is allowed to be decreasing as well.
        /// </summary>
        /// <param name="index0">Starting index (inclusive).</param>
        /// <param name="index1">End index (inclusive).</param>
        /// <returns>An array of all integers in an inclusive range a to b.</returns>
        /// <exception cref="System.ArgumentException">The range contains too many integers to fit in an array.</exception>
        public static int[] ArrayTo(this int index0, int index1)
        {
            return ArrayTo(index0, index1, 1);
        }
        /// <summary>
        /// Creates an array containing all integers in the specified range using the specified step size.
        /// </summary>
        /// <param name="index0">Starting index (inclusive).</param>
        /// <param name="index1">End index (inclusive).</param>
        /// <param name="stepSize">Step value for the list of integers.</param>
        /// <returns>An array of all integers.</returns>
        /// <exception cref="System.ArgumentException">The range contains too many integers to fit in an array.</exception>
        public static int[] ArrayTo(this int index0, int index1, int stepSize)
        {
            // Counts steps and rounds up, so the endpoint itself is not included: 0 to 10 with
            // step 3 gives length 4, that is 0, 3, 6, 9.
            var length = RequiredArrayLength(index0, index1, stepSize);
            // Equal start and end give zero steps, so the result is empty even though the range is
            // called inclusive.
            if (length <= 0)
                return new int[0];

            // Sizes of a billion or more are refused before allocating, which also keeps the cast
            // to int below in range.
            if (length >= 1000000000L)
                throw new ArgumentException("This ArrayTo() would contain too many elements: " + length.ToString());

            var result = new int[(int)length];
            // Only the magnitude of the step matters, and the sign is turned to point from index0
            // towards index1.
            if (Math.Sign(index1 - index0) != Math.Sign(stepSize))
                stepSize *= -1;

            var i = index0;
            for (var j = 0; j < result.Length; j++)
            {
                result[j] = i;
                i += stepSize;
            }
            return result;
        }
        /// <summary>
        /// Creates an array containing all integers in the specified range.
        /// The range is allowed to be decreasing as well.
        /// </summary>
        /// <param name="index0">Starting index (inclusive).</param>
        /// <param name="index1">End index (inclusive).</param>
        /// <returns>An array of all integers in an inclusive range a to b.</returns>
        public static long[] ArrayTo(this long index0, long index1)
        {
            return ArrayTo(index0, index1, 1);
        }
        /// <summary>
        /// Creates an array containing all integers in the specified range using the specified step size.
        /// </summary>
        /// <param name="index0">Starting index (inclusive).</param>
        /// <param name="index1">End index (inclusive).</param>
        /// <param name="stepSize">Step value for the list of integers.</param>
        /// <returns>An array of all integers.</returns>
        public static long[] ArrayTo(this long index0, long index1, long stepSize)
        {
            var length = RequiredArrayLength(index0, index1, stepSize);
            if (length <= 0)
                return new long[0];

            if (length >= 1000000000L)
                throw new ArgumentException("This ArrayTo() would contain too many elements: " + length.ToString());

            var result = new long[(int)length];
            if (Math.Sign(index1 - index0) != Math.Sign(stepSize))
                stepSize *= -1;

            var i = index0;
            for (var j = 0; j < result.Length; j++)
            {
                result[j] = i;
                i += stepSize;
            }
            return result;
        }
        /// <summary>
        /// Creates an array containing all integers in the specified range using the specified step size.
        /// </summary>
        /// <param name="index0">Starting index (inclusive).</param>
        /// <param name="index1">End index (inclusive).</param>
        /// <param name="stepSize">Step value for the list of integers.</param>
        /// <returns>An array of all integers.</returns>
        public static BigInteger[] ArrayTo(this BigInteger index0, BigInteger index1, BigInteger stepSize)
        {
            var length = RequiredArrayLength(index0, index1, stepSize);
            if (length <= 0)
                return new BigInteger[0];

            if (length >= 1000000000L)
                throw new ArgumentException("This ArrayTo() would contain too many elements: " + length.ToString());

            var result = new BigInteger[(int)length];
            // BigInteger has no Math.Sign overload here, so the direction is set with two explicit
            // comparisons.
            if (index1 > index0 && stepSize < 0)
                stepSize *= -1;
            if (index1 < index0 && stepSize > 0)
                stepSize *= -1;

            var i = index0;
            for (var j = 0; j < result.Length; j++)
            {
                result[j] = i;
                i += stepSize;
            }
            return result;
        }

        private static long RequiredArrayLength(int start, int limit, int step)
        {
            if (step == 0)
                throw new ArgumentException("Step size may not be zero.");

            if (start == limit)
                return 0;

            step = Math.Abs(step);
            // The subtraction is widened to long so that spans such as int.MinValue to
            // int.MaxValue cannot overflow.
            var intermediate = Math.Abs((long)limit - start);
            var size = intermediate / step;
            // Ceiling division: a partial final step still counts as one element, so 10 / 3 gives
            // 4.
            if (size * step < intermediate)
                size++;
            return size;
        }
        private static long RequiredArrayLength(long start, long limit, long step)
        {
            if (step == 0)
                throw new ArgumentException("Step size may not be zero.");

            if (start == limit)
                return 0;

            step = Math.Abs(step);
            // The span between two longs can exceed long.MaxValue, so the difference is taken in
            // BigInteger.
            var intermediate = BigInteger.Abs(new BigInteger(limit) - start);
            var size = intermediate / step;
            if (size * step < intermediate)
                size++;

            // Saturates instead of throwing on the cast, and callers then reject the value as too
            // large.
            if (size >= long.MaxValue)
                return long.MaxValue;
            return (long)size;
        }
        private static long RequiredArrayLength(BigInteger start, BigInteger limit, BigInteger step)
        {
            if (step == 0)
                throw new ArgumentException("Step size may not be zero.");

            if (start == limit)
                return 0;

            step = BigInteger.Abs(step);
            var intermediate = BigInteger.Abs(limit - start);
            var size = intermediate / step;
            if (size * step < intermediate)
                size++;

            if (size >= long.MaxValue)
                return long.MaxValue;
            return (long)size;
        }

        /// <summary>
        /// Creates a list of all integers in the inclusive range a to b.
        /// </summary>
        /// <param name="index0">Starting index (inclusive).</param>
        /// <param name="index1">End index (inclusive).</param>
        /// <returns>A list of all integers.</returns>
        public static IEnumerable<int> MarchTo(this int index0, int index1)
        {
            return MarchTo(index0, index1, 1);
        }
        /// <summary>
        /// Creates a list of all integers in the inclusive range a to b with an explicitly specified step.
        /// </summary>
        /// <param name="index0">Starting index (inclusive).</param>
        /// <param name="index1">End index (inclusive).</param>
        /// <param name="stepSize">Step value for the list of integers.</param>
        /// <returns>A list of all integers.</returns>
        public static IEnumerable<int> MarchTo(this int index0, int index1, int stepSize)
        {
            // Uses the same count as ArrayTo, so the end value is only emitted if it falls short
            // of a full step away, and equal bounds yield nothing.
            var count = RequiredArrayLength(index0, index1, stepSize);
            if (count <= 0)
            {
                yield break;
            }

            if (Math.Sign(index1 - index0) != Math.Sign(stepSize))
                stepSize *= -1;

            var k = index0;
            // The counter is long, which lets long ranges past int.MaxValue elements be enumerated
            // lazily without the ArrayTo size cap.
            for (var i = 0L; i < count;)
            {
                yield return k;
                k += stepSize;
                i++;
            }
        }
        /// <summary>
        /// Creates a list of all integers in the inclusive range a to b.
        /// </summary>
        /// <param name="index0">Starting index (inclusive).</param>
        /// <param name="index1">End index (inclusive).</param>
        /// <returns>A list of all integers.</returns>
        public static IEnumerable<long> MarchTo(this long index0, long index1)
        {
            return MarchTo(index0, index1, 1L);
        }
        /// <summary>
        /// Creates a list of all integers in the inclusive range a to b with an explicitly specified step.
        /// </summary>
        /// <param name="index0">Starting index (inclusive).</param>
        /// <param name="index1">End index (inclusive).</param>
        /// <param name="stepSize">Step value for the list of integers.</param>
        /// <returns>A list of all integers.</returns>
        public static IEnumerable<long> MarchTo(this long index0, long index1, long stepSize)
        {
            var count = RequiredArrayLength(index0, index1, stepSize);
            if (count <= 0)
                yield break;

            if (Math.Sign(index1 - index0) != Math.Sign(stepSize))
                stepSize *= -1;

            var k = index0;
            for (var i = 0L; i < count;)
            {
                yield return k;
                k += stepSize;
                i++;
            }
        }
        #endregion

        /// <summary>
        /// An empty sequence returns int.MaxValue instead of throwing.
        /// </summary>
        public static int Lowest(this IEnumerable<int> integers)
        {
            var lowest = int.MaxValue;
            foreach (var num in integers)
            {
                if (num < lowest)
                    lowest = num;
            }
            return lowest;
        }
        /// <summary>
        /// An empty sequence returns int.MinValue instead of throwing.
        /// </summary>
        public static int Highest(this IEnumerable<int> integers)
        {
            var lowest = int.MinValue;
            foreach (var num in integers)
            {
                if (num > lowest)
                    lowest = num;
            }
            return lowest;
        }
        /// <summary>
        /// Running sums are kept within int range; when the next number would leave it, the current
        /// partial mean and its count are closed off as a bucket.
        /// </summary>
        public static double Average(this IEnumerable<int> integers)
        {
            var buckets = new List<NumberBucket>();
            var i0 = 0L;
            var c0 = 0;
            foreach (var num in integers)
            {
                var i1 = i0 + num;
                // i0 is a long, so i0 + num cannot overflow here; the int bound just caps how
                // large each bucket's sum can grow.
                if (i1 > int.MaxValue || i1 < int.MinValue)
                {
                    buckets.Add(new NumberBucket((double)i0 / c0, c0));
                    i0 = num;
                    c0 = 1;
                    continue;
                }

                i0 = i1;
                c0++;
            }
            // An empty input is reported here, since it would otherwise divide by zero.
            if (c0 == 0)
                throw new InvalidOperationException("Collection must contain at least one number");
            buckets.Add(new NumberBucket((double)i0 / c0, c0));

            // Consolidate the list of buckets.
            while (true)
            {
                if (buckets.Count == 1)
                    break;
                if (buckets.Count == 2)
                {
                    buckets[0] = buckets[0].Merge(buckets[1]);
                    break;
                }

                // Merge buckets in pairs.
                for (var k = buckets.Count - 1; k > 0; k -= 2)
                {
                    buckets[k - 1] = buckets[k - 1].Merge(buckets[k]);
                    buckets.RemoveAt(k);
                }
            }

            return buckets[0].Value;
        }
        /// <summary>
        /// A double precision number with associated weight.
        /// </summary>
        internal struct NumberBucket
        {
            public NumberBucket(double value, double weight)
            {
                Value = value;
                Weight = weight;
            }

            public double Value { get; }
            public double Weight { get; }

            /// <summary>
            /// Weighted mean of two means: (2, weight 1) merged with (5, weight 2) gives 2*1/3 +
            /// 5*2/3 = 4, with weight 3.
            /// </summary>
            public NumberBucket Merge(NumberBucket bucket)
            {
                var newWeight = Weight + bucket.Weight;
                var w0 = Weight / newWeight;
                var a0 = Value * w0;
                var w1 = 1 - w0;
                var a1 = bucket.Value * w1;
                return new NumberBucket(a0 + a1, newWeight);
            }
        }
        public static string ToRomanNumeral(this int integer)
        {
            // Roman numerals have no zero, so the word "nil" is returned instead.
            if (integer == 0)
                return "nil";

            var prefix = string.Empty;
            if (integer < 0)
                prefix = "-";

            var positive = Math.Abs(integer);
            // Values of 4000 or more would need overline notation, so they fall back to decimal
            // digits, sign included.
            if (positive >= 4000)
                return integer.ToString();

            return prefix + ToRomanNumeralInternal(positive);
        }
        /// <summary>
        /// Subtractive pairs are checked from largest to smallest, so the greedy match yields
        /// standard forms: 1994 becomes M CM XC IV, written MCMXCIV.
        /// </summary>
        private static string ToRomanNumeralInternal(int number)
        {
            if (number == 0)
                return string.Empty;

            if (number >= 1000)
                return "M" + ToRomanNumeralInternal(number - 1000);
            if (number >= 900)
                return "CM" + ToRomanNumeralInternal(number - 900);
            if (number >= 500)
                return "D" + ToRomanNumeralInternal(number - 500);
            if (number >= 400)
                return "CD" + ToRomanNumeralInternal(number - 400);
            if (number >= 100)
                return "C" + ToRomanNumeralInternal(number - 100);
            if (number >= 90)
                return "XC" + ToRomanNumeralInternal(number - 90);
            if (number >= 50)
                return "L" + ToRomanNumeralInternal(number - 50);
            if (number >= 40)
                return "XL" + ToRomanNumeralInternal(number - 40);
            if (number >= 10)
                return "X" + ToRomanNumeralInternal(number - 10);
            if (number >= 9)
                return "IX" + ToRomanNumeralInternal(number - 9);
            if (number >= 5)
                return "V" + ToRomanNumeralInternal(number - 5);
            if (number >= 4)
                return "IV" + ToRomanNumeralInternal(number - 4);
            if (number >= 1)
                return "I" + ToRomanNumeralInternal(number - 1);

            return number.ToString();
        }

        private static readonly string[] _ones = new string[] { "", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine" };
        private static readonly string[] _teens = new string[] { "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
        private static readonly string[] _tens = new string[] { "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };
        private static readonly string[] _powers = new string[] { "", "Thousand", "Million", "Billion" };
        private static readonly string[] _ordinals = new string[] { "Zeroth", "First", "Second", "Third", "Fourth", "Fifth", "Sixth", "Seventh", "Eighth", "Ninth", "Tenth", "Eleventh", "Twelfth" };

        public static string ToEnglishNumeral(this int integer, string separator = " ")
        {
            if (integer == 0)
                return "Zero";
            // int.MinValue has no positive counterpart, so negating it stays negative and this
            // recursion never ends for that value.
            if (integer < 0)
                return "Negative " + ToEnglishNumeral(-integer, separator);
            return ToEnglishNumeral(integer, string.Empty, 0, separator);
        }
        /// <summary>
        /// leftDigits is the text already built for the higher part; thousands counts how many
        /// groups of three the current chunk sits above the lowest one, which picks the power word.
        /// </summary>
        private static string ToEnglishNumeral(int integer, string leftDigits, int thousands, string separator)
        {
            if (integer == 0)
                return leftDigits;
            var s = leftDigits;
            if (s.Length > 0)
                s += separator;

            if (integer < 10)
                s += _ones[integer];
            else if (integer < 20)
                s += _teens[integer - 10];
            else if (integer < 100)
                s += ToEnglishNumeral(integer % 10, _tens[integer / 10 - 2], 0, separator);
            else if (integer < 1000)
                s += ToEnglishNumeral(integer % 100, _ones[integer / 100] + separator + "Hundred", 0, separator);
            else return ToEnglishNumeral(integer % 1000, ToEnglishNumeral(integer / 1000, leftDigits, thousands + 1, separator), thousands, separator);

            // A group whose own value is zero returns early at the top, so empty groups add no
            // "Thousand" or "Million".
            if (thousands == 0)
                return s;
            return s + separator + _powers[thousands];
        }

        public static string ToEnglishOrdinal(this int integer)
        {
            if (integer < 0)
            {
                // int.MinValue cannot be negated, so it gets its own word.
                if (integer == int.MinValue)
                    return "Smallest";
                return "Minus " + ToEnglishOrdinal(-integer);
            }
            if (integer == int.MaxValue)
                return "Largest";
            // Values from zero to twelve use the spelled-out words; anything larger becomes digits
            // plus a suffix.
            if (integer < _ordinals.Length)
                return _ordinals[integer];

            var value = integer.ToString();
            switch (value[value.Length - 1])
            {
                case '1':
                    // The tens digit 1 turns 11, 12 and 13 into "th": 111 gives 111th, but 121
                    // gives 121st.
                    if (integer > 10 && value[value.Length - 2] == '1')
                        return value + "th";
                    return value + "st";
                case '2':
                    if (integer > 10 && value[value.Length - 2] == '1')
                        return value + "th";
                    return value + "nd";
                case '3':
                    if (integer > 10 && value[value.Length - 2] == '1')
                        return value + "th";
                    return value + "rd";
            }
            return value + "th";
        }

        public static int[] ToDifferenceArray(this int[] array)
        {
            // A null or empty array is reported as an ArgumentNullException in both cases.
            if (array == null || array.Length == 0)
                throw new ArgumentNullException("array");
            if (array.Length == 1)
                return new int[0];

            var result = new int[array.Length - 1];
            for (var i = 0; i < array.Length - 1; i++)
                result[i] = array[i + 1] - array[i];
            return result;
        }

        public static int FindCycle(this int[] array)
        {
            return FindCycle(array, 0);
        }
        /// <summary>
        /// Returns the smallest period at which everything after the first repeat of array[start]
        /// copies the element one period earlier, or 0 if no such period exists.
        /// </summary>
        public static int FindCycle(this int[] array, int start)
        {
            if (array == null || array.Length == 0)
                throw new ArgumentNullException("array");
            if (start < 0)
                throw new IndexOutOfRangeException("Search start may not be a negative number.");
            if (start >= array.Length)
                throw new IndexOutOfRangeException("Search start may not be larger than or equal to the length of the array.");

            // Step 1: find first reoccurance of start digit.
            var si = start;
            var di = si;
            int sep, di0;
            bool match;
            do
            {
                // Each candidate period is the gap to the next occurrence of the start value,
                // tried from nearest to farthest.
                di = ArrayEx.FirstIndexOf(array, array[si], di + 1);
                if (di < 0)
                    return 0;

                sep = di - si;
                match = true;
                // Checks that every element after the candidate repeat equals the one a period
                // earlier; {1,2,3,1,2} gives 3.
                for (di0 = di + 1; di0 < array.Length; di0++)
                {
                    if (array[di0] != array[di0 - sep])
                    {
                        match = false;
                        break;
                    }
                }
            }
            while (!match);

            return sep;
        }
        /// <summary>
        /// Guesses the next element by trying, in order, a constant, an arithmetic step, a
        /// repeating cycle, and a cycle in the differences; if all fail, it repeats the last value.
        /// </summary>
        public static int ExtendSequence(this int[] array)
        {
            if (array == null || array.Length == 0)
                return 0;
            if (array.Length == 1)
                return array[0];

            bool match;

            match = true;
            for (var i = 1;i< array.Length; i++)
            {
                if (array[0] != array[i])
                {
                    match = false;
                    break;
                }
            }
            if (match)
                return array[0];

            match = true;
            var d = array[1] - array[0];
            for (var i = 2; i < array.Length; i++)
            {
                if (array[i] - array[i - 1] != d)
                {
                    match = false;
                    break;
                }
            }
            if (match)
                return array[array.Length - 1] + d;

            var cycle = FindCycle(array);
            if (cycle > 0)
            {
                // The next element continues the cycle at position Length mod cycle: {1,2,3,1,2}
                // with cycle 3 gives array[2] = 3.
                var reps = array.Length / cycle;
                var rem = array.Length - reps * cycle;
                return array[rem];
            }

            // Try using second difference matching.
            var diff = ToDifferenceArray(array);
            cycle = FindCycle(diff);
            if (cycle > 0)
            {
                var reps = diff.Length / cycle;
                var rem = diff.Length - reps * cycle;
                // The next difference is taken from the difference cycle and added to the last
                // value: {1,2,4,5,7} has differences {1,2,1,2} and gives 8.
                return array[array.Length - 1] + diff[rem];
            }

            return array[array.Length - 1];
        }

        // BigIntegerextensions methods.
        public static object Simplify(this BigInteger integer)
        {
            // Narrows to int when the value fits, and otherwise returns the BigInteger boxed.
            if (integer >= int.MinValue && integer <= int.MaxValue)
                return (int)integer;
            return integer;
        }
        public static bool Simplify(this BigInteger integer, out int thirtytwobit)
        {
            if (integer >= int.MinValue && integer <= int.MaxValue)
            {
                thirtytwobit = (int)integer;
                return true;
            }
            thirtytwobit = 0;
            return false;
        }

        public static int DigitCount(this BigInteger integer)
        {
            integer = BigInteger.Abs(integer);
            if (integer < 10)
                return 1;

            // Log10 is only approximate near exact powers of ten, so the check below corrects the
            // count by one: 1000 has Log10 3, is at least 10^3, and so has 4 digits.
            var dg = (int)Math.Ceiling(BigInteger.Log10(integer));
            var tt = BigInteger.Pow(10, dg);
            if (integer >= tt)
                return dg + 1;
            return dg;
        }
        public static BigInteger Interpolate(this BigInteger from, BigInteger to, double factor)
        {
            var dlt = to - from;
            // The whole part of the factor is applied exactly in BigInteger and only the fraction
            // goes through double, so large deltas keep their precision for the integral steps.
            var loi = (BigInteger)factor.IntegralPart();
            var fro = factor.FractionalPart();
            return from + loi * dlt + new BigInteger(fro * (double)dlt);
        }

        public static string ToGrasshopperString(this Guid id)
        {
            var value = id.ToString("D");
            // IDs with an all-zero first group are shown with a fixed word in place of that group.
            if (value.StartsWith("00000000"))
                value = "STANDARD" + value.Substring(8);
            return value;
        }
    }
}
