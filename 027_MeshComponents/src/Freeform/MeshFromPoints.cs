/*
 * Builds a Delaunay mesh from a point list by flattening the points into a 2D space, tesselating
 * there and lifting the vertices back. The space is the plane of a planar surface input or the
 * parameter space of any other single surface. When no surface is given, it is a plane fitted
 * through the points. The TesselationSpace classes pair To2d, which yields a 2D coordinate and a
 * signed elevation off the space, with To3d, which rebuilds a 3D point from the two. Points that
 * land on the same rounded 2D coordinate are used once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace MeshComponents.Freeform
{
    [IoId("00000000-6f4c-4671-9892-2f29c184d838")]
    [Author("ObleDor")]
    public sealed class MeshFromPoints : Component
    {
        public MeshFromPoints() : base(new Nomen("Mesh From Points", "Create a mesh by tesselating a collection of points, using a Delaunay triangulation algorithm.", "Mesh", "Freeform", 3, (Rank)43))
        {
        }

        public MeshFromPoints(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Points", "Pt", "Collection of points.", Grasshopper2.Parameters.Access.Twig);
            inputs.AddSurface("Space", "Sf", "Optional underlying space in which to perform tesselation.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Delaunay-compliant mesh with vertices at all non-coincident points.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point3d>? ipts);
            access.GetItem(1, out object? surface);

            Point3d[] pts = ipts.NonNullItems.ToArray();

            TesselationSpace? space = null;
            if (surface is not null)
            {
                // Breps, SubDs and anything else that is not a single surface fall to the default
                // branch and stop the component with an error.
                switch (SurfaceBroker.CastOrConvert(surface, out Surface? srf, out Brep? _, out SubD? _))
                {
                    case SurfaceLikeType.Surf:
                        // A plane surface is flattened with its plane rather than with its surface
                        // parameters.
                        if (srf is PlaneSurface ps)
                        {
                            space = new PlaneTesselationSpace(ps.Plane);
                            break;
                        }

                        space = new SurfaceTesselationSpace(srf);
                        break;

                    default:
                        access.AddError("Invalid Surface", "Only single surfaces can be used as tesselation spaces.");
                        return;
                }
            }

            if (space is null)
            {
                // Without a surface, the points are projected onto their best-fit plane.
                if (Plane.FitPlaneToPoints(pts, out Plane best) == PlaneFitResult.Failure)
                {
                    access.AddError("Invalid Input", "No plane could be fitted through the points.");
                    return;
                }

                space = new PlaneTesselationSpace(best);
            }

            // pts2 and elee are filled in step, so index k in both describes the same kept point;
            // count tracks how many points were kept.
            var rounded = new HashSet<Point2d>();
            var pts2 = new Point2d[pts.Length];
            var elee = new double[pts.Length];
            int count = 0;
            for (int i = 0; i < pts.Length; i++)
            {
                if (!pts[i].IsValid)
                    continue;

                Point3d pt = pts[i];
                space.To2d(pt, out Point2d pt2, out double elevation);

                // Rounding to 12 decimals makes 2D coordinates that differ only by tiny numeric
                // noise equal, so the HashSet drops them as duplicates. The first point to claim a
                // coordinate keeps its elevation.
                pt2.X = Math.Round(pt2.X, 12);
                pt2.Y = Math.Round(pt2.Y, 12);

                if (!rounded.Add(pt2))
                    continue;

                pts2[count] = pt2;
                elee[count] = elevation;
                count++;
            }

            // Trims both arrays to the kept points so that their length can be checked against the
            // mesh vertex count below.
            Array.Resize(ref pts2, count);
            Array.Resize(ref elee, count);

            var mesh = Tesselation.Tesselate(pts2, null, null, null, false, false, 0, out string title, out string message);
            if (mesh is null)
            {
                access.AddError(title, message);
                return;
            }

            // Lifting pairs mesh vertex i with elee[i], which holds only if the tesselation kept
            // one vertex per input, in input order. When the counts differ, the mesh stays in the
            // flat 2D coordinates.
            if (mesh.Vertices.Count != elee.Length)
            {
                access.AddWarning("Vertex Mismatch", "The mesh vertices do not match the input points, meaning the tesselation is 2D only.");
            }
            else
            {
                for (int i = 0; i < elee.Length; i++)
                {
                    Point3d v3 = mesh.Vertices.Point3dAt(i);
                    Point3d pt = space.To3d(new Point2d(v3.X, v3.Y), elee[i]);
                    mesh.Vertices.SetVertex(i, pt);
                }
            }

            mesh.Normals.ComputeNormals();
            access.SetItem(0, mesh);
        }
    }

    /// <summary>
    /// Maps between 3D points and a 2D domain for tesselation. XClosed and YClosed are true only
    /// when the range is finite at both ends, and the base ranges are unbounded.
    /// </summary>
    internal abstract class TesselationSpace
    {
        public bool XClosed => !double.IsInfinity(XRange.T0) && !double.IsInfinity(XRange.T1);
        public bool YClosed => !double.IsInfinity(YRange.T0) && !double.IsInfinity(YRange.T1);
        public virtual Interval XRange => new Interval(double.NegativeInfinity, double.PositiveInfinity);
        public virtual Interval YRange => new Interval(double.NegativeInfinity, double.PositiveInfinity);
        public abstract void To2d(Point3d p3, out Point2d p2, out double elevation);
        public abstract Point3d To3d(Point2d p2, double elevation);
    }

    internal sealed class PlaneTesselationSpace : TesselationSpace
    {
        private readonly Plane _plane;
        public PlaneTesselationSpace(Plane plane) => _plane = plane;

        public override void To2d(Point3d p3, out Point2d p2, out double elevation)
        {
            // The 2D coordinates are the point's plane parameters, and the elevation is its signed
            // distance along the plane normal, which To3d passes back as the third coordinate of
            // PointAt.
            _plane.ClosestParameter(p3, out double x, out double y);
            p2 = new Point2d(x, y);
            elevation = _plane.DistanceTo(p3);
        }
        public override Point3d To3d(Point2d p2, double elevation) => _plane.PointAt(p2.X, p2.Y, elevation);
    }

    internal sealed class SurfaceTesselationSpace : TesselationSpace
    {
        private readonly Surface _surface;
        public SurfaceTesselationSpace(Surface surface) => _surface = surface;

        public override void To2d(Point3d p3, out Point2d p2, out double elevation)
        {
            // The 2D coordinates are the surface parameters of the closest point; elevation is the
            // signed distance from the tangent plane there, along the surface normal.
            _surface.ClosestPoint(p3, out double x, out double y);
            p2 = new Point2d(x, y);

            var plane = new Plane(_surface.PointAt(x, y), _surface.NormalAt(x, y));
            elevation = plane.DistanceTo(p3);
        }
        public override Point3d To3d(Point2d p2, double elevation)
        {
            Point3d point = _surface.PointAt(p2.X, p2.Y);
            // A zero elevation skips evaluating the normal and returns the surface point itself.
            if (elevation != 0)
                point += _surface.NormalAt(p2.X, p2.Y) * elevation;
            return point;
        }
    }
}
