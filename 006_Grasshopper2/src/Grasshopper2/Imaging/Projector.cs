/*
 * Maps any integer index to a valid index from 0 to one less than the domain size. One of three
 * tiling rules is chosen once in the constructor and stored as both a 32-bit and a 64-bit
 * delegate. `Clip` clamps to the first or last index, `Tile` wraps modulo the size, and `Flip`
 * mirrors about the last index, so the sequence bounces back and forth without repeating the end
 * cells.
 */
using System;

namespace Grasshopper2.Imaging
{
    internal sealed class Projector
    {
        private readonly Int32 _domain;
        private readonly Int32 _fulcrum;
        private readonly Func<Int32, Int32> _op32;
        private readonly Func<Int64, Int64> _op64;

        public Projector(Int32 domain, SamplerTiling type)
        {
            switch (type)
            {
                case SamplerTiling.Clip:
                    // For `Clip`, `_domain` stores the last valid index rather than the count.
                    _domain = domain - 1;
                    _op32 = Clip32;
                    _op64 = Clip64;
                    break;

                case SamplerTiling.Tile:
                    _domain = domain;
                    _op32 = Tile32;
                    _op64 = Tile64;
                    break;

                case SamplerTiling.Flip:
                    // The mirrored period is 2 * (n - 1): for n = 4, the fulcrum is 3 and the
                    // period is 6, so indices 0 to 7 give 0, 1, 2, 3, 2, 1, 0, 1.
                    _fulcrum = domain - 1;
                    _domain = 2 * _fulcrum;
                    _op32 = Flip32;
                    _op64 = Flip64;
                    break;

                default:
                    throw new IndexOutOfRangeException("unknown type.");
            }
        }

        private Int32 Clip32(Int32 value)
        {
            return value < 0 ? 0 : value > _domain ? _domain : value;
        }

        private Int32 Tile32(Int32 value)
        {
            if (value >= 0)
            {
                return value < _domain ? value : value % _domain;
            }

            // In C#, `%` keeps the sign of the dividend, so -1 % 4 is -1; adding the domain and
            // taking the remainder again gives 3.
            return (value % _domain + _domain) % _domain;
        }

        private Int32 Flip32(Int32 value)
        {
            if (value < 0)
            {
                value = (value % _domain + _domain) % _domain;
            }
            else if (value >= _domain)
            {
                value %= _domain;
            }

            // Values past the fulcrum are reflected: with n = 4, the value 4 gives 3 - (4 - 3) =
            // 2, and -1 first wraps to 5 and then reflects to 1.
            return value <= _fulcrum ? value : _fulcrum - (value - _fulcrum);
        }

        private Int64 Clip64(Int64 value)
        {
            return value < 0 ? 0 : value > _domain ? _domain : value;
        }

        private Int64 Tile64(Int64 value)
        {
            if (value >= 0)
            {
                return value < _domain ? value : value % _domain;
            }

            return (value % _domain + _domain) % _domain;
        }

        private Int64 Flip64(Int64 value)
        {
            if (value < 0)
            {
                value = (value % _domain + _domain) % _domain;
            }
            else if (value >= _domain)
            {
                value %= _domain;
            }

            return value <= _fulcrum ? value : _fulcrum - (value - _fulcrum);
        }

        /// <summary>
        /// Dispatches to the rule chosen in the constructor, so the tiling mode is not tested on
        /// every call.
        /// </summary>
        public Int32 Project(Int32 value)
        {
            return _op32(value);
        }

        public Int64 Project(Int64 value)
        {
            return _op64(value);
        }
    }
}
