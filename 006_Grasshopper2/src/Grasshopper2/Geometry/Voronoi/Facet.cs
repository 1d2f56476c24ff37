/*
 * Represents a planar polygon paired with an origin point that replaces the fitted plane's origin.
 * On construction it precomputes a perimeter-weighted centroid and a radius measured from the
 * origin. It can emit a closed polyline, a mesh that is either a plain polygon or a triangle fan
 * around the origin, and a cleaned copy. The cleaned copy drops vertices within tolerance of an
 * earlier neighbour and is built by the private constructor, which reuses the plane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Extensions;
using Rhino.Collections;
using Rhino.Geometry;

namespace Grasshopper2.Geometry.Voronoi
{
    public class Facet
    {
        private readonly Plane _plane;
        private readonly Point3d[] _vertices;

        public Facet(Point3d origin, IEnumerable<Point3d> vertices)
        {
            // Fitting fails for collinear or otherwise unfit point sets, which throws. Only the
            // fitted orientation is kept, because the origin is overwritten next.
            if (Plane.FitPlaneToPoints(vertices, out _plane) != PlaneFitResult.Success)
                throw new ArgumentException("vertices must be coplanar, but not collinear.");
            _plane.Origin = origin;
            _vertices = vertices.ToArray();
            Centroid = ComputeCentre(_vertices);
            Radius = ComputeRadius(origin, _vertices);
        }

        /// <summary>
        /// Takes the plane and array as given. Clean uses it to keep the same plane and origin.
        /// </summary>
        private Facet(Plane plane, Point3d[] vertices)
        {
            _plane = plane;
            _vertices = vertices;
            Centroid = ComputeCentre(_vertices);
            Radius = ComputeRadius(_plane.Origin, _vertices);
        }

        /// <summary>
        /// Compares squared distances and takes one square root at the end, giving the largest
        /// distance from the origin to any vertex.
        /// </summary>
        private static double ComputeRadius(Point3d origin, Point3d[] vertices)
        {
            double max = 0.0;

            for (int i = vertices.Length - 1; i >= 0; i--)
            {
                var pt = vertices[i];

                double ex = origin.X - pt.X;
                double ey = origin.Y - pt.Y;
                double ez = origin.Z - pt.Z;

                double d = ex * ex + ey * ey + ez * ez;
                max = Math.Max(max, d);
            }

            return Math.Sqrt(max);
        }

        /// <summary>
        /// Averages edge midpoints weighted by edge length, with the closing edge included through
        /// the modulo. For a square (0,0),(2,0),(2,2),(0,2), each edge has length 2, the midpoints
        /// sum to (4,4), and the weighted sum (8,8) divided by 8 gives (1,1).
        /// </summary>
        private static Point3d ComputeCentre(Point3d[] vertices)
        {
            double r = 0.0;
            var pt = Point3d.Origin;
            for (int i = 0; i < vertices.Length; i++)
            {
                int j = i;
                int n = (i + 1) % vertices.Length;

                var pj = vertices[j];
                var pn = vertices[n];

                var md = 0.5 * (pj + pn);
                double l = pj.DistanceTo(pn);

                pt += md * l;
                r += l;
            }
            pt /= r;
            return pt;
        }

        public Plane Plane => _plane;

        public Point3d Origin => _plane.Origin;

        public Point3d Centroid { get; }

        public double Radius { get; }

        public Point3d[] Vertices => _vertices.Duplicate();

        /// <summary>
        /// Repeats the first vertex at the end so the polyline is closed.
        /// </summary>
        public Polyline ToPolyline()
        {
            var poly = new Polyline(_vertices.Length + 1);
            poly.AddRange(_vertices);
            poly.Add(_vertices[0]);
            return poly;
        }

        /// <summary>
        /// Without the origin, meshes the closed outline. With it, builds a fan in which vertex 0
        /// is the origin and face i joins the origin, vertex i+1 and the next one, with the last
        /// face wrapping back to 1. Four corners give faces (0,1,2),(0,2,3),(0,3,4),(0,4,1).
        /// </summary>
        public Mesh ToMesh(bool includeOrigin)
        {
            if (!includeOrigin)
                return Mesh.CreateFromClosedPolyline(ToPolyline());

            var msh = new Mesh();
            var vertices = new Point3d[_vertices.Length + 1];
            vertices[0] = _plane.Origin;

            Array.Copy(_vertices, 0, vertices, 1, _vertices.Length);
            msh.Vertices.AddVertices(vertices);

            var ff = new MeshFace[_vertices.Length];
            for (int i = 0; i < _vertices.Length; i++)
            {
                int n1 = i + 1;
                int n2 = i + 2;
                if (n2 >= vertices.Length)
                    n2 = 1;
                ff[i] = new MeshFace(0, n1, n2);
            }

            msh.Faces.AddFaces(ff);
            msh.Normals.ComputeNormals();
            return msh;
        }

        public Facet Clean(double tolerance)
        {
            // A facet whose diameter around the origin is below tolerance is discarded entirely.
            if (2d * Radius < tolerance)
                return null;

            int original = _vertices.Length;
            var dropped = new HashSet<int>();
            // From each vertex, walks forward around the loop while the following vertices stay
            // within tolerance of that start vertex, marking them for removal. The walk stops at
            // the first farther one. With tolerance 1, if B is 0.5 from A and C is 1.2 from A, B
            // is dropped and the walk ends at C.
            for (int i = 0; i < original; i++)
            {
                var ptI = _vertices[i];
                for (int o = 1; o < original; o++)
                {
                    int j = (i + o) % original;
                    var ptJ = _vertices[j];

                    if (ptI.DistanceTo(ptJ) > tolerance)
                        break;

                    _ = dropped.Add(j);
                }
            }

            // Returns the same instance when nothing was dropped.
            if (dropped.Count == 0)
                return this;

            int n = original - dropped.Count;
            // Fewer than three surviving vertices cannot form a facet, so null is returned.
            if (n < 3)
                return null;

            var newVertices = new List<Point3d>(original);
            for (int i = 0; i < _vertices.Length; i++)
            {
                if (dropped.Contains(i))
                    continue;
                newVertices.Add(_vertices[i]);
            }

            return new Facet(_plane, newVertices.ToArray());
        }
    }
}
