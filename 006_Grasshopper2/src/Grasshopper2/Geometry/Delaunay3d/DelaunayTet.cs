namespace Grasshopper2.Geometry.Delaunay3d
{
    /// <summary>
    /// A tetrahedron of the Delaunay tetrahedralisation: four vertex indices and, for each vertex,
    /// the index of the tetrahedron across the face opposite it (-1 on the hull).
    /// </summary>
    public struct DelaunayTet
    {
        public int A, B, C, D;
        public int N0, N1, N2, N3;
    }
}
