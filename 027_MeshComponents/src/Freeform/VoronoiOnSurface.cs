/*
 * Builds Voronoi-style cells for a set of points in the parameter space of a surface. Process
 * pulls each point to its closest (u, v) on the surface, tessellates those 2D parameters into a
 * mesh, and then walks the radially sorted edges of every mesh vertex. Each edge yields a
 * perpendicular line through its midpoint. X intersects neighbouring perpendiculars to give cell
 * corners, and Y extends the open ends of cells around boundary vertices. The polylines are output
 * in mesh vertex order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace MeshComponents.Freeform
{
    [IoId("00000000-00f9-4565-a116-28880f1e2fea")]
    [Author("AlexK")]
    public sealed class VoronoiOnSurface : Component
    {
        public VoronoiOnSurface() : base(new Nomen("Voronoi On Surface", 
            "Construct a Voronoi tesselation within the UV space of a surface.", 
            "Intersect", "Region", 55)) { }
        public VoronoiOnSurface(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Points", "Pt", "Points to tesselate.", Access.Twig);
            inputs.AddSurface("Surface", "Sf", "Underlying surface for tesselation.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Cells", "Cl", "Voronoi cells.", Access.Twig);
        }

        /// <summary>
        /// Intersects two of the lines as infinite lines, picking them by index modulo the array
        /// length so that an index equal to Length wraps to 0. The result is the midpoint of the
        /// two closest points, which is their crossing point when they meet. Returns false with
        /// Point3d.Unset when LineLine fails, for example on parallel lines.
        /// </summary>
        internal static bool X(Line[] lines, int i, int j, out Point3d p)
        {
            if (Intersection.LineLine(lines[i % lines.Length], lines[j % lines.Length], 
                out double a, out double b))
            {
                var pt0 = lines[i % lines.Length].PointAt(a);
                var pt1 = lines[j % lines.Length].PointAt(b);
                p = 0.5 * pt0 + 0.5 * pt1;
                return true;
            }
            p = Point3d.Unset;
            return false;
        }

        /// <summary>
        /// Finds where line a meets line b, then steps length units along a's unit tangent from
        /// that spot. If the tangent lies within about a right angle of direction, the step goes
        /// backwards; otherwise it goes forwards. The point therefore lands on the side facing away
        /// from direction. When the intersection fails, the point is Unset and false is returned.
        /// </summary>
        internal static bool Y(Line a, Line b, Vector3d direction, double length, out Point3d p)
        {
            if (!Intersection.LineLine(a, b, out double u0, out _))
            {
                p = Point3d.Unset;
                return false;
            }
            var tangent = a.UnitTangent;
            if (tangent.IsParallelTo(direction, 0.5 * Math.PI) >= 0)
            {
                p = a.PointAt(u0) - length * tangent;
            }
            else
            {
                p = a.PointAt(u0) + length * tangent;
            }
            return true;
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetTwig<Point3d>(0, out var twigPts);
            _ = access.GetItem<object>(1, out object? objSrf);
            // A non-null err from SurfaceBroker stops processing with an error.
            var srf = SurfaceBroker.ToSurface(objSrf, out string err);
            if (err != null)
            {
                access.AddError("Invalid Surface", err);
                return;
            }

            // Group bits of geometry together for convenience.
            var pts = twigPts.NonNullItems.ToArray();
            Point2d[] uvs = new Point2d[pts.Length];
            for (int i = 0; i < pts.Length; i++)
            {
                _ = srf.ClosestPoint(pts[i], out double u, out double v);
                uvs[i] = new Point2d(u, v);
            }

            // And tessalate.
            var mesh = Tesselation.Tesselate(uvs.ToArray(), null, null, null, false, false, 
                0.0, out string name, out string msg);
            // A null mesh means tessellation failed, and name and msg carry the error title and
            // text.
            if (mesh is null)
            {
                access.AddError(name, msg);
                return;
            }

            // When the counts differ, mesh vertex i may not belong to input point i, but
            // processing still continues.
            if (mesh.Vertices.Count != uvs.Length)
            {
                access.AddWarning("Vertex Mismatch", "The tesselation lacks a 1-to-1 " +
                    "correspondence with the input points.");
            }

            var cells = new List<Polyline>();
            for (int i = 0; i < mesh.TopologyVertices.Count; i++)
            {
                // SortEdges puts the vertex's edges in radial order, so consecutive entries are
                // neighbours around the vertex. The corner intersections below depend on this
                // order.
                mesh.TopologyVertices.SortEdges(i);
                int[] connectedEdges = mesh.TopologyVertices.ConnectedEdges(i);

                // Ignore isolated mesh vertices.
                if (connectedEdges.IsNullOrEmpty())
                {
                    continue;
                }

                // Collect lines from connectivity.
                var innerLines = new Line[connectedEdges.Length];
                var outerLines = new Line[connectedEdges.Length];
                bool hasBoundary = false;
                for (int j = 0; j < connectedEdges.Length; j++)
                {
                    // For each edge the outer line starts at the edge midpoint, with the edge
                    // direction turned a quarter turn in XY. For example, direction (2, 0, 0)
                    // gives (0, -2, 0), so the line is the edge's perpendicular bisector.
                    var lineBetweenFaceCenters = mesh.TopologyEdges.EdgeLine(connectedEdges[j]);
                    innerLines[j] = lineBetweenFaceCenters;

                    // Extend an orthogonal line in the plane of the voronoi.
                    outerLines[j] = new Line(lineBetweenFaceCenters.PointAt(0.5), 
                        new Vector3d(lineBetweenFaceCenters.Direction.Y, -lineBetweenFaceCenters.Direction.X, 0));

                    if (!hasBoundary)
                    {
                        // An edge with exactly one adjacent face is naked, so one such edge marks
                        // the vertex as lying on the mesh boundary.
                        hasBoundary = mesh.TopologyEdges.GetConnectedFaces(connectedEdges[j]).Length == 1;
                    }
                }

                // Build the cell curve.
                var cell = new Polyline(connectedEdges.Length + 1);
                // Each pair of neighbouring bisectors gives one corner, so n edges give up to n -
                // 1 corners, and failed pairs are skipped. Bisectors of two edges of the same
                // triangle meet at its circumcentre.
                for (int j = 0; j < outerLines.Length - 1; j++)
                {
                    if (X(outerLines, j, j + 1, out var subPt))
                    {
                        cell.Add(subPt);
                    }
                }
                // A boundary vertex keeps its cell open. Instead of closing it, each end gains a
                // point one unit along its outermost bisector, placed by Y opposite the given
                // tangent.
                if (hasBoundary)
                {
                    if (Y(outerLines[0], outerLines[1], cell.TangentAt(0.5), 1.0, 
                        out var endPt))
                    {
                        cell.Insert(0, endPt);
                    }
                    int s = outerLines.Length;
                    if (Y(outerLines[s - 1], outerLines[s - 2], -cell.TangentAt(cell.Count - 0.5), 1.0, 
                        out var startPt))
                    {
                        cell.Add(startPt);
                    }
                }
                else
                {
                    // An interior vertex closes its cell with the corner of the last and first
                    // bisectors, then repeats the first point.
                    if (X(outerLines, outerLines.Length - 1, 0, out var subPt))
                    {
                        cell.Add(subPt);
                        cell.Add(cell[0]);
                    }
                }
                cells.Add(cell);
            }

            access.SetTwig(0, Garden.TwigFromList(cells));
        }
    }
}
