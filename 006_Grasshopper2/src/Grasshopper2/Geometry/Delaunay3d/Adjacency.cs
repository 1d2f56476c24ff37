using System;
using System.Collections.Generic;

namespace Grasshopper2.Geometry.Delaunay3d
{
    /// <summary>
    /// The Delaunay neighbours of every vertex in compressed (CSR) form: the neighbours of vertex i
    /// are Neighbors[Offsets[i]] up to, not including, Neighbors[Offsets[i + 1]], sorted and unique.
    /// </summary>
    internal sealed class Adjacency
    {
        public int[] Offsets;
        public int[] Neighbors;

        /// <summary>
        /// Collects the edges of every live tetrahedron of the builder; the INF vertex of the
        /// ghost tetrahedra is left out.
        /// </summary>
        public static Adjacency Build(DelaunayBuilder builder, int vertexCount)
        {
            var sets = new HashSet<int>[vertexCount];
            for (int t = 0; t < builder.TetSlotCount; t++)
            {
                if (!builder.IsAlive(t))
                    continue;
                var tet = builder.GetTet(t);
                for (int i = 0; i < 4; i++)
                {
                    int a = DelaunayBuilder.GetV(ref tet, i);
                    if (a == DelaunayBuilder.INF)
                        continue;
                    for (int j = 0; j < 4; j++)
                    {
                        int b = DelaunayBuilder.GetV(ref tet, j);
                        if (j == i || b == DelaunayBuilder.INF)
                            continue;
                        (sets[a] ??= new HashSet<int>()).Add(b);
                    }
                }
            }

            var offsets = new int[vertexCount + 1];
            for (int i = 0; i < vertexCount; i++)
                offsets[i + 1] = offsets[i] + (sets[i]?.Count ?? 0);

            var neighbors = new int[offsets[vertexCount]];
            for (int i = 0; i < vertexCount; i++)
            {
                if (sets[i] == null)
                    continue;
                sets[i].CopyTo(neighbors, offsets[i]);
                Array.Sort(neighbors, offsets[i], sets[i].Count);
            }

            return new Adjacency { Offsets = offsets, Neighbors = neighbors };
        }
    }
}
