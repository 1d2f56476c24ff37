/*
 * Converts clipped cell polygons and single tetrahedra into Rhino meshes with double-precision
 * vertices. Every face gets its own copies of its corner points, so the meshes are unwelded and
 * ComputeNormals produces flat per-face shading.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Geometry.Delaunay3d
{
    internal static class MeshOutput
    {
        /// <summary>
        /// Faces index into pts as x, y, z triples at 3 * index. Triangles and quads become single
        /// faces, while larger polygons become a triangle fan grouped into one ngon. For example, a
        /// hexagon gives (0,1,2), (0,2,3), (0,3,4) and (0,4,5).
        /// </summary>
        public static Mesh BuildCellMesh(List<double> pts, List<int[]> faces)
        {
            var m = new Mesh();
            m.Vertices.UseDoublePrecisionVertices = true;
            for (int f = 0; f < faces.Count; f++)
            {
                var idx = faces[f];
                if (idx.Length == 3)
                {
                    int a = m.Vertices.Add(pts[3 * idx[0]], pts[3 * idx[0] + 1], pts[3 * idx[0] + 2]);
                    int b = m.Vertices.Add(pts[3 * idx[1]], pts[3 * idx[1] + 1], pts[3 * idx[1] + 2]);
                    int c = m.Vertices.Add(pts[3 * idx[2]], pts[3 * idx[2] + 1], pts[3 * idx[2] + 2]);
                    m.Faces.AddFace(a, b, c);
                }
                else if (idx.Length == 4)
                {
                    int a = m.Vertices.Add(pts[3 * idx[0]], pts[3 * idx[0] + 1], pts[3 * idx[0] + 2]);
                    int b = m.Vertices.Add(pts[3 * idx[1]], pts[3 * idx[1] + 1], pts[3 * idx[1] + 2]);
                    int c = m.Vertices.Add(pts[3 * idx[2]], pts[3 * idx[2] + 1], pts[3 * idx[2] + 2]);
                    int d = m.Vertices.Add(pts[3 * idx[3]], pts[3 * idx[3] + 1], pts[3 * idx[3] + 2]);
                    m.Faces.AddFace(a, b, c, d);
                }
                else
                {
                    // Fan-triangulate the convex polygon and group the triangles into an ngon.
                    var verts = new List<int>(idx.Length);
                    for (int k = 0; k < idx.Length; k++)
                        verts.Add(m.Vertices.Add(pts[3 * idx[k]], pts[3 * idx[k] + 1], pts[3 * idx[k] + 2]));
                    var fan = new List<int>(idx.Length - 2);
                    for (int k = 1; k + 1 < idx.Length; k++)
                        fan.Add(m.Faces.AddFace(verts[0], verts[k], verts[k + 1]));
                    foreach (var ngon in new[] { MeshNgon.Create(verts, fan) })
                        m.Ngons.AddNgon(ngon);
                }
            }
            m.Normals.ComputeNormals();
            return m;
        }

        public static Mesh BuildTetMesh(Point3d a, Point3d b, Point3d c, Point3d d)
        {
            var m = new Mesh();
            m.Vertices.UseDoublePrecisionVertices = true;
            // Three copies of a, b, c, d sit at indices 0–3, 4–7 and 8–11. Each of the twelve is
            // used by exactly one face below, so no two faces share a vertex.
            m.Vertices.AddVertices(new[] { a, b, c, d, a, b, c, d, a, b, c, d });
            m.Faces.AddFace(1, 3, 2);  // opposite A
            m.Faces.AddFace(0, 6, 7);  // opposite B
            m.Faces.AddFace(4, 11, 5); // opposite C
            m.Faces.AddFace(8, 9, 10); // opposite D
            m.Normals.ComputeNormals();
            return m;
        }
    }
}
