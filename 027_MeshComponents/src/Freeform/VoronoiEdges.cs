/*
 * Builds the Voronoi edges for points lying roughly in a plane, along with the input indices of
 * the two cells each edge separates. Points are gathered with their leaf index, moved to world XY,
 * deduplicated and tesselated, as in the cell component. Each tesselation edge then yields one
 * Voronoi edge: an interior edge links the circumcentres of its two triangles, and a boundary edge
 * becomes a ray of length Extend from its triangle's circumcentre. The edges output carries no
 * metadata, while the index outputs carry each side's point metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Types.Shapes;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Freeform
{
    [IoId("00000000-59a7-4aea-9594-0c54779bbe05")]
    [Author("ObleDor")]
    public sealed class VoronoiEdges : Component
    {
        public VoronoiEdges()
          : base(new Grasshopper2.UI.Nomen("Voronoi Edges", "Construct the 2D voronoi edges for a collection of points.", "Intersect", "Region", rank: Grasshopper2.UI.Rank.Vital))
        {
        }

        public VoronoiEdges(IReader reader)
          : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Points", "Pt", "Points to tesselate.", Grasshopper2.Parameters.Access.Twig, Grasshopper2.Parameters.Requirement.MustExist);
            inputs.AddPlane("Plane", "Pl", "Optional plane override. If omitted, the best fit plane is used.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
            inputs.AddNumber("Extend", "Ex", "Extension length of voronoi edges going off to infinity.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(1.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddLine("Edges", "Ln", "Voronoi cell edges.", Grasshopper2.Parameters.Access.Twig);
            outputs.AddInteger("Index A", "Ai", "Lowest adjacent cell index.", Grasshopper2.Parameters.Access.Twig);
            outputs.AddInteger("Index B", "Bi", "Highest adjacent cell index.", Grasshopper2.Parameters.Access.Twig);
        }

        /// <summary>
        /// Reads corners A, B and C of the face as a triangle and returns its circumcentre, which
        /// is the Voronoi vertex. It also returns the incentre, which lies inside the triangle and
        /// serves as an inside reference when orienting boundary rays.
        /// </summary>
        internal static (Point3d, Point3d) FacePoint(Mesh mesh, int fi)
        {
            var face = mesh.Faces[fi];
            var a = mesh.Vertices.Point3dAt(face.A);
            var b = mesh.Vertices.Point3dAt(face.B);
            var c = mesh.Vertices.Point3dAt(face.C);
            var tri = new Triangle(a, b, c);

            return (tri.CircumCentre, tri.InCentre);
        }
        
        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point3d> twig);
            access.GetItem(1, out Plane plane);
            access.GetItem(2, out double extend);

            var allPoints = new List<Point3d>();
            var allMeta = new List<MetaData>();
            // Records the leaf positions of the kept points, so output indices refer to the input
            // twig even after null or invalid leaves are skipped.
            var allIndex = new List<int>();
            for (int i = 0; i < twig.LeafCount; ++i)
            {
                var pear = twig[i];
                if (pear is not null)
                {
                    if (pear.Item.IsValid)
                    {
                        allIndex.Add(i);
                        allPoints.Add(pear.Item);
                        allMeta.Add(pear.Meta);
                    }
                }
            }

            if (!plane.IsValid && Rhino.Geometry.Plane.FitPlaneToPoints(allPoints, out plane) == PlaneFitResult.Failure)
            {
                access.AddError("Invalid Points", "No plane could be fitted through the points.");
                return;
            }

            // For the tesselation method to work, we need to transpose the points to the XY Plane.

            var transform = Transform.PlaneToPlane(plane, Rhino.Geometry.Plane.WorldXY);
            var untransform = Transform.PlaneToPlane(Rhino.Geometry.Plane.WorldXY, plane);


            var set = new HashSet<Point2d>();
            var points = new List<Point2d>();
            var meta = new List<MetaData>();
            // Maps each deduplicated point back to its leaf index in the input twig; with leaf 1
            // null and leaves 0 and 2 at distinct positions, trace is [0,2].
            var trace = new List<int>();
            for (int i = 0; i < allPoints.Count; ++i)
            {
                var point3d = allPoints[i];
                point3d.Transform(transform);
                var point2d = point3d.To2d();
                if (set.Add(point2d))
                {
                    points.Add(point2d);
                    meta.Add(allMeta[i]);
                    trace.Add(allIndex[i]);
                }
            }

            var mesh = Tesselation.Tesselate(points.ToArray(), null, null, null, false, false, 0, out var fa, out var fb);
            if (mesh is null)
            {
                access.AddError(fa, fb);
                return;
            }

            if (mesh.Vertices.Count != points.Count)
            {
                access.AddWarning("Vertex Mismatch", "The tesselation lacks a 1-to-1 correspondence with the input points.");
                meta = null;
            }

            var lineList = new List<Line>();
            var indexA = new List<int>();
            var indexB = new List<int>();
            var lineMeta = new List<MetaData>();
            var lineMeta2 = new List<MetaData>();
            for (int i = 0; i < mesh.TopologyEdges.Count; ++i)
            {
                var pair = mesh.TopologyEdges.GetTopologyVertices(i);
                // The first mesh vertex of each topology vertex stands for it and is then used as
                // an index into trace and meta. Sorting makes A the lower index.
                var intA = mesh.TopologyVertices.MeshVertexIndices(pair.I)[0];
                var intB = mesh.TopologyVertices.MeshVertexIndices(pair.J)[0];
                Maths.Sort(ref intA, ref intB);
                var faces = mesh.TopologyEdges.GetConnectedFaces(i);
                // A boundary edge has one triangle, so its Voronoi edge runs off to infinity and
                // is cut at the Extend length.
                if (faces.Length == 1)
                {
                    var (cc, ic) = FacePoint(mesh, faces[0]);

                    var edge = mesh.TopologyEdges.EdgeLine(i);
                    // Heads from the circumcentre towards the edge midpoint. This points outwards
                    // when the circumcentre lies on the triangle's side of the edge.
                    var direction = edge.PointAt(0.5) - cc;
                    direction.Unitize();

                    // Ensure that the direction points away from the edge mid-point.
                    var za = Vector3d.CrossProduct(edge.Direction, cc - edge.From).Z;
                    // The Z of each cross product gives the side of the edge a point lies on. The
                    // incentre is always inside the triangle, so differing signs mean the
                    // circumcentre lies beyond the edge, as in an obtuse triangle, and the
                    // direction must be reversed.
                    var zb = Vector3d.CrossProduct(edge.Direction, ic - edge.From).Z;
                    if (Math.Sign(za) != Math.Sign(zb))
                        direction *= -1.0;

                    var far = cc + direction * extend;

                    // Both ends are mapped back from world XY to the working plane.
                    lineList.Add(new Line(untransform * cc, untransform * far));
                    indexA.Add(trace[intA]);
                    indexB.Add(trace[intB]);
                    // meta can be null after a vertex mismatch, in which case no metadata is added.
                    lineMeta.Add(meta?[intA]);
                    lineMeta2.Add(meta?[intB]);
                }
                else if (faces.Length == 2)
                {
                    var (cc, _) = FacePoint(mesh, faces[0]);
                    var (far, _) = FacePoint(mesh, faces[1]);

                    lineList.Add(new Line(untransform * cc, untransform * far));

                    indexA.Add(trace[intA]);
                    indexB.Add(trace[intB]);
                    lineMeta.Add(meta?[intA]);
                    lineMeta2.Add(meta?[intB]);
                }
                else
                {
                    // An edge with no faces or more than two adds nothing. The error is reported,
                    // but the remaining edges are still processed.
                    access.AddError("Invalid Tesselation", "The tesselation contained a non-manifold edge and cannot be trusted to be correct.");
                }
            }

            // The line list holds no metadata, while the two index outputs carry the metadata of
            // cells A and B.
            access.SetTwig(0, Garden.TwigFromList(lineList));
            access.SetTwig(1, Garden.TwigFromList(indexA, lineMeta));
            access.SetTwig(2, Garden.TwigFromList(indexB, lineMeta2));
        }
    }
}
