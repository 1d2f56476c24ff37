using Grasshopper2.Extensions;
using Rhino;
using System;
using System.Diagnostics.Contracts;
using System.Numerics;

namespace Grasshopper2
{
    public sealed class NumericRange
    {
        private readonly double[] _doubles;
        private readonly int[] _integers;
        private readonly BigInteger[] _bigIntegers;

        public NumericRange(int[] array)
        {
            // The caller's array is kept by reference, not copied, so later edits to it show
            // through.
            _integers = array;
            Array = array;
            Length = array.Length;
        }

        public NumericRange(BigInteger[] array)
        {
            // Scans for any value outside the int range; for example {1, 2} becomes int[] {1, 2}
            // with IsInteger true, while {1, 2^40} stays BigInteger.
            bool outside = false;
            foreach (var i in array)
            {
                if (i < int.MinValue || i > int.MaxValue) { outside = true; break; }
            }

            if (!outside)
            {
                _integers = array.Convert(bi => (int)bi);
                Array = _integers;
                Length = _integers.Length;
                return;
            }

            _bigIntegers = array;
            Array = array;
            Length = array.Length;
        }

        public NumericRange(double[] array)
        {
            bool outside = false;
            foreach (var d in array)
            {
                // The range check guards the int cast below; one element failing either test keeps
                // the whole array as doubles.
                if (!d.IsInteger32() || d < int.MinValue || d > int.MaxValue) { outside = true; break; }
            }

            if (!outside)
            {
                _integers = array.Convert(bi => (int)bi);
                Array = _integers;
                Length = _integers.Length;
                return;
            }

            _doubles = array;
            Array= array;
            Length = array.Length;
        }

        public static implicit operator NumericRange(double[] array) { return new NumericRange(array); }
        public static implicit operator NumericRange(int[] array) { return new NumericRange(array); }
        public static implicit operator NumericRange(BigInteger[] array) { return new NumericRange(array); }

        public bool IsDouble => _doubles != null;
        public bool IsInteger => _integers != null;
        public bool IsBigInteger => _bigIntegers != null;

        public Array Array { get; }
        public int Length { get; }

        /// <summary>
        /// Boxes the element from whichever backing array is set, so callers receive int, double or
        /// BigInteger objects.
        /// </summary>
        public object this[int index]
        {
            get
            {
                if (_doubles!=null)
                {
                    return _doubles[index];
                }

                if (_integers != null)
                {
                    return _integers[index];
                }

                if (_bigIntegers != null)
                {
                    return _bigIntegers[index];
                }

                return null;
            }
        }

        /// <summary>
        /// Each typed accessor reads only its own backing field, so calling the wrong one throws
        /// NullReferenceException; check the Is* flags first.
        /// </summary>
        public double Num64(int index)
        {
            return _doubles[index];
        }

        public int Int32(int index)
        {
            return _integers[index];
        }

        public BigInteger IntXx(int index)
        {
            return _bigIntegers[index];
        }

        /// <summary>
        /// Tries to get the most lossless version of the data as a double
        /// </summary>
        /// <returns>A double array.</returns>
        public double[] ToDoubleArray()
        {
            // A double-backed range returns its stored array itself, so writes to the result
            // change this range.
            if (_doubles != null) return _doubles;
            if (_integers != null) return _integers.Convert(i => (double)i);
            if (_bigIntegers != null) return _bigIntegers.Convert(i => (double)i);
            return null;
        }
    }
}
