/*
 * Flags that select which outputs are built; each member is its own bit, so several combine with
 * bitwise OR.
 */
using System;

namespace Grasshopper2.Geometry.Delaunay3d
{
    /// <summary>
    /// The outputs <see cref="DelaunayVoronoi3d.Compute"/> is asked to build.
    /// </summary>
    [Flags]
    public enum DelaunayVoronoiOutputs
    {
        None = 0,
        VoronoiCells = 1,
        VoronoiEdges = 2,
        DelaunayEdges = 4,
        Tets = 8,
        DelaunayMeshes = 16,
        Adjacency = 32,
        DelaunayEdgeTopology = 64,
        /// <summary>
        /// The OR of the seven flags, 1+2+4+8+16+32+64 = 127.
        /// </summary>
        All = VoronoiCells | VoronoiEdges | DelaunayEdges | Tets | DelaunayMeshes | Adjacency | DelaunayEdgeTopology
    }
}
