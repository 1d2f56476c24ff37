/*
 * Builds a small patch around each mesh vertex: a triangle fan whose rim runs through the
 * centroids of the faces touching that vertex and, optionally, through points on the edges between
 * those faces. FaceFan gathers the vertex's faces, rotates each so the vertex is corner A, and
 * chains them by shared edges into rotation order. Iterate then walks that order to produce the
 * rim points. VertexRegion turns the rim into a fan mesh and a closed polyline, and Process
 * gathers one of each per vertex into two twigs.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace MeshComponents.Topology
{
    [IoId("00000000-be8c-474f-b8f2-97f54b5ada9f")]
    [Author("ObleDor")]
    public sealed class VertexNeighbourhood : Component
    {
        public VertexNeighbourhood() : base(new Nomen(
            "Vertex Neighbourhood",
            "Create small patches covering the surrounding neighbourhood of every vertex in a mesh.",
            "Mesh", "Topology", 40, (Rank)10))
        {
        }

        public VertexNeighbourhood(IReader reader) : base(reader) { }
        protected override void AddInputs(InputAdder inputs)
        {
            // The default input is a grid of 3 by 3 faces, so it has 16 vertices and yields 16
            // patches and 16 boundaries.
            inputs.AddMesh("Mesh", "Ms", "Mesh for neighbourhood extraction.",
                access: Grasshopper2.Parameters.Access.Item).Set(Mesh.CreateFromPlane(Plane.WorldXY,
                new Interval(-1, 1), new Interval(-1, 1), 3, 3));
            inputs.AddBoolean("With Edges", "We", "Include edge points in the neigbourhood.", 
                ("Include", "Include edge points."), ("Exclude", "Exclude edge points.")).Set(true);
            inputs.AddEnum<EdgeMethod>("Edge Points", "Ep", "Location of neighbourhood boundary points on edges.",
                EdgeMethod.Centroid);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Neighbourhood", "Nh", "Neighbourhood of each vertex.",
                access: Grasshopper2.Parameters.Access.Twig);
            outputs.AddPolyline("Boundary", "Bd", "Boundary of each neighbourhood.",
                access: Grasshopper2.Parameters.Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Mesh mesh);
            access.GetItem(1, out bool withEdges);
            access.GetItem(2, out EdgeMethod edgeMethod);

            if (mesh.Normals.Count != mesh.Vertices.Count)
                mesh.RebuildNormals();

            // Index i in both arrays belongs to vertex i of the input mesh, and the twigs keep
            // that order.
            var neighborhoods = new Mesh[mesh.Vertices.Count];
            var boundaries = new Polyline[mesh.Vertices.Count];
            for (var i = 0; i < mesh.Vertices.Count; i++)
            {
                // Face centroids are always part of the rim here; only the edge points depend on
                // the With Edges input.
                var (polyline, mesh2) = VertexRegion(mesh, i, true, withEdges, edgeMethod);
                neighborhoods[i] = mesh2;
                boundaries[i] = polyline;
            }

            access.SetTwig(0, Garden.TwigFromList(neighborhoods));
            access.SetTwig(1, Garden.TwigFromList(boundaries));
        }

        /// <summary>
        /// Returns the closed rim polyline and a fan mesh whose vertex 0 is the centre vertex and
        /// whose vertices 1 to n are the rim points. For example, an interior vertex with four
        /// quads and edges included gives 8 rim points, faces (0,1,2) to (0,7,8) and the closing
        /// face (0,8,1). A corner vertex with one quad gives 3 rim points and only the faces
        /// (0,1,2) and (0,2,3).
        /// </summary>
        private static (Polyline, Mesh) VertexRegion(Mesh mesh, int vertex,
            bool includeFaces, bool includeEdges, EdgeMethod edgePointMethod)
        {
            var fan = new FaceFan(mesh, vertex);
            var polyline = new Polyline();
            polyline.AddRange(fan.Iterate(mesh, includeFaces, includeEdges, edgePointMethod));

            var output = new Mesh();
            // Double precision keeps the copied points at the source coordinates instead of
            // rounding them to single precision.
            output.Vertices.UseDoublePrecisionVertices = true;
            output.Vertices.Add(mesh.Vertices.Point3dAt(vertex));
            output.Vertices.AddVertices(polyline);
            for (var i = 1; i < polyline.Count; i++)
                output.Faces.AddFace(new MeshFace(0, i, i + 1));
            // A closed fan wraps all the way round, so the last rim point is joined back to the
            // first.
            if (!fan.Open)
                output.Faces.AddFace(new MeshFace(0, polyline.Count, 1));
            output.Normals.ComputeNormals();

            // For an open fan the boundary passes through the centre vertex between the two border
            // points. Every boundary is then closed by repeating its first point, e.g. p1, p2, p3,
            // v, p1 for a corner.
            if (fan.Open)
                polyline.Add(mesh.Vertices.Point3dAt(vertex));
            polyline.Add(polyline[0]);

            return (polyline, output);
        }

        /// <summary>
        /// Rotates a face so the given vertex becomes corner A while keeping the winding, so
        /// afterwards A-B and A-D are the two edges at that vertex; for a RhinoCommon triangle C
        /// equals D, so A-D is A-C.
        /// </summary>
        private static MeshFace OrderFace(MeshFace face, int vertex)
        {
            if (face.IsTriangle) return OrderTri(face, vertex);
            return OrderQuad(face, vertex);
        }

        private static MeshFace OrderTri(MeshFace face, int vertex)
        {
            if (face.A == vertex) return face;
            if (face.B == vertex) return new MeshFace(face.B, face.C, face.A);
            if (face.C == vertex) return new MeshFace(face.C, face.A, face.B);
            // Thrown when the face does not use the vertex at all.
            throw new InvalidOperationException($"Face {face} is not connected to vertex {vertex}.");
        }

        private static MeshFace OrderQuad(MeshFace face, int vertex)
        {
            if (face.A == vertex) return face;
            if (face.B == vertex) return new MeshFace(face.B, face.C, face.D, face.A);
            if (face.C == vertex) return new MeshFace(face.C, face.D, face.A, face.B);
            if (face.D == vertex) return new MeshFace(face.D, face.A, face.B, face.C);
            throw new InvalidOperationException($"Face {face} is not connected to vertex {vertex}.");
        }

        /// <summary>
        /// Faces around one vertex, each rotated by OrderFace and sorted so that each face's A-B
        /// edge is shared with the next face's B or D corner.
        /// </summary>
        private readonly struct FaceFan
        {
            public readonly int Vertex;
            public readonly MeshFace[] Faces;

            public bool Open
            {
                get
                {
                    // With zero or one face the fan counts as open. Two faces form a closed fan
                    // only when the first face's A-D edge is also shared with the second. With
                    // three or more faces, the fan is closed when the first and last faces share
                    // an edge.
                    switch (Faces.Length)
                    {
                        case 0: return true;
                        case 1: return true;
                        case 2:
                        {
                            var a = Faces[0];
                            var b = Faces[1];
                            return a.D != b.B && a.D != b.D;
                        }
                        default:
                            return Adjacency(Faces[0], Faces.Last()) == 0;
                    }
                }
            }

            public FaceFan(Mesh mesh, int vertex)
            {
                Vertex = vertex;
                // Faces are looked up by index and rotated before sorting, because SortFaces
                // compares corners B and D relative to A.
                var vertexFaces = mesh.Vertices.GetVertexFaces(vertex);
                Faces = new MeshFace[vertexFaces.Length];
                for (var i = 0; i < vertexFaces.Length; i++)
                {
                    var face = mesh.Faces[vertexFaces[i]];
                    Faces[i] = OrderFace(face, vertex);
                }
                Faces = SortFaces(Faces);
            }

            public FaceFan(int vertex, MeshFace[] faces)
            {
                Vertex = vertex;
                Faces = new MeshFace[faces.Length];
                for (var i = 0; i < faces.Length; i++)
                    Faces[i] = OrderFace(faces[i], vertex);
                Faces = SortFaces(Faces);
            }

            public IEnumerable<Point3d> Iterate(Mesh mesh, bool includeFaces, bool includeEdges, EdgeMethod edgeMethod)
            {
                // An open fan starts with a point on the first face's A-D edge, which no earlier
                // face shares, and ends with one on the last face's A-B edge, so the rim reaches
                // the mesh border at both ends.
                if (Open)
                {
                    if (edgeMethod == EdgeMethod.Centroid)
                        yield return MeshEdgePoint(mesh, Faces[0].A, Faces[0].D);
                    else
                        yield return MeshEdgePoint(mesh, Faces[0].A, Faces[0].D, Faces[0], MeshFace.Unset);
                }

                // Points alternate centroid, shared-edge point, centroid and so on; four faces in
                // a closed fan give c0, e01, c1, e12, c2, e23, c3, e30.
                for (var i = 0; i < Faces.Length; i++)
                {
                    if (includeFaces) yield return Centroid(mesh, Faces[i]);
                    if (!includeEdges) continue;
                    var j = i + 1;
                    if (j == Faces.Length)
                    {
                        // The last face wraps to the first only on a closed fan; on an open fan
                        // its outer edge is handled after the loop.
                        if (Open) break;
                        j = 0;
                    }

                    // Neighbouring faces that share no edge add no edge point.
                    if (!SharedEdge(Faces[i], Faces[j], out var e0, out var e1)) continue;
                    if (edgeMethod == EdgeMethod.Centroid)
                        yield return MeshEdgePoint(mesh, e0, e1);
                    else
                        yield return MeshEdgePoint(mesh, e0, e1, Faces[i], Faces[j]);
                }

                if (Open)
                {
                    if (edgeMethod == EdgeMethod.Centroid)
                        yield return MeshEdgePoint(mesh, Faces.Last().A, Faces.Last().B);
                    else
                        yield return MeshEdgePoint(mesh, Faces.Last().A, Faces.Last().B, Faces.Last(), MeshFace.Unset);
                }
            }
        }

        /// <summary>
        /// Returns 1 when b shares a's A-B edge (b follows a in the fan), -1 when it shares a's A-D
        /// edge (b precedes a), and 0 otherwise; both faces must already have the fan vertex as
        /// corner A.
        /// </summary>
        private static int Adjacency(MeshFace a, MeshFace b)
        {
            if (a.B == b.B || a.B == b.D) return 1;
            if (a.D == b.B || a.D == b.D) return -1;
            return 0;
        }

        /// <summary>
        /// Reports the shared edge as the fan vertex e0 = a.A plus a's other corner on that edge;
        /// on failure e1 equals e0 and false is returned.
        /// </summary>
        private static bool SharedEdge(MeshFace a, MeshFace b, out int e0, out int e1)
        {
            e0 = a.A;
            if (a.B == b.B || a.B == b.D)
            {
                e1 = a.B;
                return true;
            }

            if (a.D == b.B || a.D == b.D)
            {
                e1 = a.D;
                return true;
            }

            e1 = e0;
            return false;
        }

        private static Line MeshEdge(Mesh mesh, int e0, int e1)
        {
            var a = mesh.Vertices.Point3dAt(e0);
            var b = mesh.Vertices.Point3dAt(e1);
            return new Line(a, b);
        }

        /// <summary>
        /// Plain midpoint of the edge, used for EdgeMethod.Centroid.
        /// </summary>
        private static Point3d MeshEdgePoint(Mesh mesh, int e0, int e1)
        {
            var a = mesh.Vertices.Point3dAt(e0);
            var b = mesh.Vertices.Point3dAt(e1);
            return 0.5 * a + 0.5 * b;
        }

        /// <summary>
        /// Edge point for EdgeMethod values other than Centroid. With two faces it is where the
        /// edge meets the line between their centroids. With a single face, where MeshFace.Unset
        /// stands in for the other, it is the point on the edge nearest that face's centroid.
        /// </summary>
        private static Point3d MeshEdgePoint(Mesh mesh, int e0, int e1, MeshFace a, MeshFace b)
        {
            var line = MeshEdge(mesh, e0, e1);
            // Trimming 1e-6 of the edge's length off both ends keeps results off the two end
            // vertices.
            line = new Line(line.PointAt(1.0E-6), line.PointAt(1 - 1.0E-6));
            var hasA = a.IsValid();
            var hasB = b.IsValid();
            if (hasA && hasB)
            {
                var centreA = Centroid(mesh, a);
                var centreB = Centroid(mesh, b);
                var ray = new Line(centreA, centreB);
                // LineLine gives the parameter on the edge nearest the centroid line, and clipping
                // it to 0..1 keeps the point on the trimmed edge. If the lines give no
                // intersection, the code falls through to the midpoint.
                if (Intersection.LineLine(line, ray, out var t, out _))
                    return line.PointAt(t.Clip(0, 1));
            }
            else if (hasA)
            {
                return line.ClosestPoint(Centroid(mesh, a), true);
            }
            else if (hasB)
            {
                return line.ClosestPoint(Centroid(mesh, b), true);
            }

            return line.PointAt(0.5);
        }

        private static Point3d Centroid(Mesh mesh, MeshFace face)
        {
            if (face.IsTriangle)
                return Centroid(mesh.Vertices.Point3dAt(face.A), mesh.Vertices.Point3dAt(face.B),
                    mesh.Vertices.Point3dAt(face.C));
            return Centroid(mesh.Vertices.Point3dAt(face.A), mesh.Vertices.Point3dAt(face.B),
                mesh.Vertices.Point3dAt(face.C), mesh.Vertices.Point3dAt(face.D));
        }

        private static Point3d Centroid(Point3d a, Point3d b, Point3d c)
        {
            var t = new Grasshopper2.Types.Shapes.Triangle(a, b, c);
            return t.AreaCentre;
        }

        /// <summary>
        /// Area centre of a quad. Splitting along diagonal a-c gives two triangles whose centroids
        /// define one line, and splitting along b-d gives another; the area centre lies on both, so
        /// their crossing is used. For non-planar quads the two closest points differ and are
        /// averaged, and if the lines give no intersection the corner average is used.
        /// </summary>
        private static Point3d Centroid(Point3d a, Point3d b, Point3d c, Point3d d)
        {
            var a1 = Centroid(a, c, b);
            var b1 = Centroid(a, c, d);
            var c1 = Centroid(b, d, a);
            var d1 = Centroid(b, d, c);
            var diagonalA = new Line(a1, b1);
            var diagonalB = new Line(c1, d1);
            if (!Intersection.LineLine(diagonalA, diagonalB, out var tA, out var tB))
                return 0.25 * a + 0.25 * b + 0.25 * c + 0.25 * d;
            var pA = diagonalA.PointAt(tA);
            var pB = diagonalB.PointAt(tB);
            return 0.5 * pA + 0.5 * pB;
        }

        /// <summary>
        /// Grows a chain from faces[0], prepending faces that share the first face's A-D edge and
        /// appending faces that share the last face's A-B edge, with repeated passes until all are
        /// placed. A pass that places nothing ends the loop, so faces not reachable through shared
        /// edges are left out. The array must be non-empty, because faces[0] is read first.
        /// </summary>
        private static MeshFace[] SortFaces(MeshFace[] faces)
        {
            var output = new List<MeshFace>(faces.Length) { faces[0] };
            // unset[i] marks faces not yet placed in the chain; index 0 is already placed as the
            // seed.
            var unset = ArrayEx.Create(true, faces.Length);
            unset[0] = false;
            while (output.Count < faces.Length)
            {
                var found = false;
                for (var i = 1; i < faces.Length; i++)
                {
                    if (!unset[i]) continue;
                    var other = faces[i];
                    if (Adjacency(output[0], other) < 0)
                    {
                        output.Insert(0, other);
                        unset[i] = false;
                        found = true;
                    }
                    else if (Adjacency(output.Last(), other) > 0)
                    {
                        output.Add(other);
                        unset[i] = false;
                        found = true;
                    }
                }

                if (!found) break;
            }

            return output.ToArray();
        }
    }
}
