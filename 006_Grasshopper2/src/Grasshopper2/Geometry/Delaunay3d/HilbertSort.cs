/*
 * Orders points along a 3D Hilbert curve so they can be used as an insertion sequence.
 * SortedIndices scales each axis of the points' bounds onto the integers 0 to 65535. HilbertKey
 * then turns the three quantised coordinates into a 48-bit key, and the indices are sorted by that
 * key.
 */
using System;

namespace Grasshopper2.Geometry.Delaunay3d
{
    internal static class HilbertSort
    {
        private const int Bits = 16;

        // Quantise to 16 bits per axis, compute a 3D Hilbert key, and return point
        // indices ordered along it. Spatially close points get close keys, which
        // keeps the walks of incremental insertion short.
        public static int[] SortedIndices(double[] xs, double[] ys, double[] zs, int count)
        {
            double minX = double.PositiveInfinity, minY = double.PositiveInfinity, minZ = double.PositiveInfinity;
            double maxX = double.NegativeInfinity, maxY = double.NegativeInfinity, maxZ = double.NegativeInfinity;
            for (int i = 0; i < count; i++)
            {
                if (xs[i] < minX) minX = xs[i];
                if (xs[i] > maxX) maxX = xs[i];
                if (ys[i] < minY) minY = ys[i];
                if (ys[i] > maxY) maxY = ys[i];
                if (zs[i] < minZ) minZ = zs[i];
                if (zs[i] > maxZ) maxZ = zs[i];
            }

            const double maxCoord = (1 << Bits) - 1;
            // An axis with no extent gets scale 0, so every point quantises to 0 on that axis
            // instead of causing a division by zero. Example: x ranging from 0 to 10 gives a scale
            // of 6553.5, so x = 5 becomes 32767 after truncation.
            double sx = maxX > minX ? maxCoord / (maxX - minX) : 0;
            double sy = maxY > minY ? maxCoord / (maxY - minY) : 0;
            double sz = maxZ > minZ ? maxCoord / (maxZ - minZ) : 0;

            var keys = new ulong[count];
            var order = new int[count];
            for (int i = 0; i < count; i++)
            {
                uint qx = (uint)((xs[i] - minX) * sx);
                uint qy = (uint)((ys[i] - minY) * sy);
                uint qz = (uint)((zs[i] - minZ) * sz);
                keys[i] = HilbertKey(qx, qy, qz);
                order[i] = i;
            }

            // Sorts order in step with keys. Points with equal keys share a quantised cell and
            // come out in no guaranteed order.
            Array.Sort(keys, order);
            return order;
        }

        private static ulong HilbertKey(uint x, uint y, uint z)
        {
            uint X = x, Y = y, Z = z;
            // Skilling's transpose-to-Hilbert-index, 16 bits per axis.
            for (uint q = 1u << (Bits - 1); q > 1; q >>= 1)
            {
                uint p = q - 1;
                if ((X & q) != 0) X ^= p; else { uint t = (X ^ X) & p; X ^= t; X ^= t; }
                if ((Y & q) != 0)  X ^= p; else { uint t = (X ^ Y) & p; X ^= t; Y ^= t; }
                if ((Z & q) != 0)  X ^= p; else { uint t = (X ^ Z) & p; X ^= t; Z ^= t; }
            }
            // This step XORs each axis with the previous one. t2 then gathers inversions from Z's
            // bits and applies them to all three axes.
            Y ^= X;
            Z ^= Y;
            uint t2 = 0;
            for (uint q = 1u << (Bits - 1); q > 1; q >>= 1)
                if ((Z & q) != 0) t2 ^= q - 1;
            X ^= t2;
            Y ^= t2;
            Z ^= t2;

            // Interleaves the bits from the top down, with X taking the highest bit of each 3-bit
            // group. Sixteen groups give a 48-bit key.
            ulong key = 0;
            for (int i = Bits - 1; i >= 0; i--)
            {
                key = (key << 3)
                    | (((ulong)((X >> i) & 1) << 2))
                    | (((ulong)((Y >> i) & 1) << 1))
                    | ((ulong)((Z >> i) & 1));
            }
            return key;
        }
    }
}
