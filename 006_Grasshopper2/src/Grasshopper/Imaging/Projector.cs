/*
 * Maps any integer index onto a valid position in an axis of a given length, using one of three
 * rules: clamp to the edges, repeat, or mirror back and forth. The constructor picks the rule once
 * and stores it as delegates, so Project does no branching on the tiling type. The 32- and 64-bit
 * paths follow identical logic.
 */
using System;

namespace Grasshopper.Imaging
{
    internal sealed class Projector
    {
        private readonly int _domain;
        private readonly int _fulcrum;
        private readonly Func<int, int> _op32;
        private readonly Func<long, long> _op64;

        public Projector(int domain, SamplerTiling type)
        {
            switch (type)
            {
                case SamplerTiling.Clip:
                    // Stores the last valid index; with domain 5, -3 becomes 0 and 7 becomes 4.
                    _domain = domain - 1;
                    _op32 = Clip32;
                    _op64 = Clip64;
                    break;
                case SamplerTiling.Tile:
                    // With domain 5, -1 becomes (-1 % 5 + 5) % 5 = 4, and 7 becomes 2.
                    _domain = domain;
                    _op32 = Tile32;
                    _op64 = Tile64;
                    break;
                case SamplerTiling.Flip:
                    _fulcrum = domain - 1;
                    _domain = 2 * _fulcrum;
                    _op32 = Flip32;
                    _op64 = Flip64;
                    break;
                default:
                    // Any value outside the three known tiling types is rejected here.
                    throw new IndexOutOfRangeException("unknown type.");
            }
        }

        private int Clip32(int value)
        {
            if (value < 0)
                return 0;

            if (value > _domain)
                return _domain;

            return value;
        }

        private int Tile32(int value)
        {
            // The C# remainder keeps the sign of the dividend, so adding the period and taking the
            // remainder again brings negative values into [0, _domain).
            if (value < 0)
                return (value % _domain + _domain) % _domain;

            if (value >= _domain)
                return value % _domain;

            return value;
        }

        private int Flip32(int value)
        {
            if (value < 0)
                value = (value % _domain + _domain) % _domain;
            else if (value >= _domain)
                value = value % _domain;

            // Values past the fulcrum are mirrored back: with _fulcrum 4, 6 becomes 2 and 7
            // becomes 1.
            if (value > _fulcrum)
                return _fulcrum - (value - _fulcrum);

            return value;
        }

        private long Clip64(long value)
        {
            if (value < 0)
                return 0;

            if (value > _domain)
                return _domain;

            return value;
        }

        private long Tile64(long value)
        {
            if (value < 0)
                return (value % _domain + _domain) % _domain;

            if (value >= _domain)
                return value % _domain;

            return value;
        }

        private long Flip64(long value)
        {
            if (value < 0)
                value = (value % _domain + _domain) % _domain;
            else if (value >= _domain)
                value = value % _domain;

            if (value > _fulcrum)
                return _fulcrum - (value - _fulcrum);

            return value;
        }

        public int Project(int value) => _op32(value);

        public long Project(long value) => _op64(value);
    }
}
