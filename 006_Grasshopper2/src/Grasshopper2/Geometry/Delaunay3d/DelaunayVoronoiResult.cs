/*
 * Plain container of public fields for the Delaunay and Voronoi outputs: cell and tetrahedron
 * meshes, merged vertices with an original-to-merged index map, tets, edges, adjacency and the
 * clip box.
 */
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Geometry.Delaunay3d
{
    public sealed class DelaunayVoronoiResult
    {
        public Mesh[] VoronoiCells;
        public Point3d[] Vertices;
        public int[] OriginalToMerged;
        public DelaunayTet[] Tets;
        public Mesh[] DelaunayMeshes;
        public Line[] VoronoiEdges;
        public Line[] DelaunayEdges;
        public int[][] Adjacency;
        public IndexPair[] DelaunayEdgeTopology;
        public BoundingBox ClipBox;
    }
}
