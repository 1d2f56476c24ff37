/*
 * Builds one Voronoi cell outline per tesselation vertex for points lying roughly in a plane.
 * Valid points are moved to world XY, deduplicated by exact 2D position and tesselated. Around
 * each vertex, the perpendicular bisectors of its sorted edges are intersected pairwise, and
 * neighbouring bisectors meet at the cell's corners. Cells whose vertex touches a boundary edge
 * are left open and get two extension points built by Y, while interior cells are closed. Outlines
 * are mapped back to the plane and emitted with the input metadata unless the vertex counts
 * disagree.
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
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace MeshComponents.Freeform
{
    [IoId("00000000-36da-4cb4-8d0a-e7714d911e63")]
    [Author("ObleDor")]
    public sealed class VoronoiCells : Component
    {
        public VoronoiCells()
          : base(new Grasshopper2.UI.Nomen("Voronoi Cells", "Construct the 2D voronoi cell boundaries for a collection of points.", "Intersect", "Region", rank: Grasshopper2.UI.Rank.Normal))
        {
        }

        public VoronoiCells(IReader reader)
          : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Points", "Pt", "Points to tesselate.", Grasshopper2.Parameters.Access.Twig, Grasshopper2.Parameters.Requirement.MustExist);
            inputs.AddPlane("Plane", "Pl", "Optional plane override. If omitted, the best fit plane is used.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
             inputs.AddNumber("Extend", "Ex", "Extension length of cell boundaries going off to infinity.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(1.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPolyline("Cells", "Cl", "Voronoi cells.", Grasshopper2.Parameters.Access.Twig);
        }

        internal static bool X(Line[] lines, int i, int j, out Point3d p)
        {
            if (Intersection.LineLine(lines[i % lines.Length], lines[j % lines.Length], out double v, out double u))
            {
                var point = lines[i % lines.Length].PointAt(v);
                var point2 = lines[j % lines.Length].PointAt(u);
                p = 0.5 * point + 0.5 * point2;
                return true;
            }

            p = Point3d.Unset;
            return false;
        }
        
        /// <summary>
        /// Intersects a and b, then steps length units along a's tangent from the point on a. The
        /// sign is chosen so the result lies on the side opposite direction: if the tangent is
        /// classed as not opposing direction it is subtracted, otherwise it is added.
        /// </summary>
        internal static bool Y(Line a, Line b, Vector3d direction, double length, out Point3d p)
        {
            if (!Intersection.LineLine(a, b, out double i, out double j))
            {
                p = Point3d.Unset;
                return false;
            }

            var t = a.UnitTangent;
            if (t.IsParallelTo(direction, 0.5 * Math.PI) >= 0)
                p = a.PointAt(i) - length * t;
            else
                p = a.PointAt(i) + length * t;

            return true;
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point3d> twig);
            access.GetItem(1, out Plane plane);
            access.GetItem(2, out double extend);

            var allPoints = new List<Point3d>();
            var allMeta = new List<MetaData>();
            foreach (var pear in twig.NonNullPears)
            {
                if (pear.Item.IsValid)
                {
                    allPoints.Add(pear.Item);
                    allMeta.Add(pear.Meta);
                }
            }

            // A supplied valid plane is kept; otherwise one is fitted through the valid points.
            if (!plane.IsValid && Rhino.Geometry.Plane.FitPlaneToPoints(allPoints, out plane) == PlaneFitResult.Failure)
            {
                access.AddError("Invalid Points", "No plane could be fitted through the points.");
                return;
            }

            // For the tesselation method to work, we need to transpose the points to the XY plane.

            var transform = Transform.PlaneToPlane(plane, Rhino.Geometry.Plane.WorldXY);
            var untransform = Transform.PlaneToPlane(Rhino.Geometry.Plane.WorldXY, plane);

            // The first occurrence of each 2D position wins and keeps its metadata. Later
            // duplicates are dropped so the tesselation sees distinct vertices.
            var set = new HashSet<Point2d>();
            var points = new List<Point2d>();
            var meta = new List<MetaData>();
            for (int i = 0; i < allPoints.Count; ++i)
            {
                var point3d = allPoints[i];
                point3d.Transform(transform);
                var point2d = point3d.To2d();
                if (set.Add(point2d))
                {
                    points.Add(point2d);
                    meta.Add(allMeta[i]);
                }
            }

            var mesh = Tesselation.Tesselate(points.ToArray(), null, null, null, false, false, 0, out var fa, out var fb);
            if (mesh is null)
            {
                access.AddError(fa, fb);
                return;
            }

            // Without a one-to-one vertex match the metadata cannot be paired with cells one by
            // one, so the output carries none.
            if (mesh.Vertices.Count != points.Count)
            {
                access.AddWarning("Vertex Mismatch", "The tesselation lacks a 1-to-1 correspondence with the input points.");
                meta = null;
            }

            var curves = new List<Polyline>();
            for (int i = 0; i < mesh.TopologyVertices.Count; ++i)
            {
                // Put edges in a well-defined order.
                mesh.TopologyVertices.SortEdges(i);

                // A vertex with no edges gets no cell.
                var dangly = mesh.TopologyVertices.ConnectedEdges(i);
                if (dangly.IsNullOrEmpty())
                {
                    continue;
                }
                
                var dualLines = new Line[dangly.Length];
                var lines = new Line[dangly.Length];
                var boundary = false;

                for (int j = 0; j < dangly.Length; ++j)
                {
                    var line = mesh.TopologyEdges.EdgeLine(dangly[j]);
                    dualLines[j] = line;
                    // The bisector runs through the edge midpoint, with the edge direction turned
                    // a quarter turn in the XY plane; an edge along (1,0,0) gives a bisector along
                    // (0,-1,0).
                    lines[j] = new Line(line.PointAt(0.5), new Vector3d(line.Direction.Y, -line.Direction.X, 0));
                    // A single edge with only one adjacent face marks the vertex as lying on the
                    // tesselation boundary, where its cell is unbounded.
                    if (!boundary)
                        boundary = mesh.TopologyEdges.GetConnectedFaces(dangly[j]).Length == 1;
                }

                var polyline = new Polyline(dangly.Length + 1);
                // Corners come from each pair of neighbouring bisectors in sorted edge order; a
                // pair that does not intersect adds no corner.
                for (int j = 0; j < lines.Length - 1; ++j)
                {
                    if (X(lines, j, j + 1, out var point))
                        polyline.Add(point);
                }
                if (boundary)
                {
                    // The start extension is placed before the first corner, away from the
                    // direction of the first segment. The end extension uses the reversed tangent
                    // of the last segment, so it lands past the last corner. Extend sets both
                    // distances.
                    if (Y(lines[0], lines[1], polyline.TangentAt(0.5), extend, out var f))
                        polyline.Insert(0, f);
                    int count = lines.Length;
                    if (Y(lines[count - 1], lines[count - 2], -polyline.TangentAt(polyline.Count - 0.5), extend, out var g))
                        polyline.Add(g);
                }
                else
                {
                    // The wrapping pair of last and first bisectors supplies the final corner of a
                    // closed cell.
                    if (X(lines, lines.Length - 1, 0, out var point))
                    {
                        polyline.Add(point);
                        polyline.Add(polyline[0]); // Closed manually at the end.
                    }
                }

                // Moves the outline from world XY back to the working plane.
                polyline.Transform(untransform);

                curves.Add(polyline);
            }

            access.SetTwig(0, Garden.TwigFromList(curves, meta));
        }
    }
}
