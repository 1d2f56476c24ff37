/*
 * Fits the smallest-area triangle around a set of points in a plane and reports which points lie
 * on its boundary. GetPointsInPlane supplies the plane together with each point's 2D coordinates
 * in it. TrySmallestEnclosingTriangle works on those 2D coordinates, and its corners are mapped
 * back to 3D through the same plane. Each input point is then tested against the boundary of the
 * 2D triangle, and the matching indices refer to positions in the input list.
 */
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Polygons
{
    /// <summary>
    /// "Triangle Around Points" component.
    /// </summary>
    [IoId("00000000-b873-49fd-8939-847b0f4ec385")]
    [Author("ObleDor")]
    public sealed class SpanningTriangle : Component
    {
        public SpanningTriangle()
          : base(new Nomen("Triangle Around Points", "Create the minimum area triangle " +
            "containing a given set of points.", "Curve", "Polygon", 20))
        { }

        public SpanningTriangle(IReader reader)
          : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane("Plane", "Pl", "Triangle plane.", Access.Item).Set(Plane.WorldXY);
            // The points input uses twig access, so all points arrive together and are enclosed by
            // one triangle.
            inputs.AddPoint("Points", "Pt", "Points to encompass.", Access.Twig)
                  .Set(new Point3d(0, 0, 0), new Point3d(1, 0, 0),
                       new Point3d(1, 1, 0), new Point3d(0.5, 1.5, 0),
                       new Point3d(0.6, 0.5, 0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTriangle("Triangle", "Tr", "Smallest triangle which contains " +
              "all the points.", Access.Item);

            outputs.AddInteger("Indices", "Ix", "Indices of points on bounding " +
              "triangle.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            Plane plane = default;
            Point3d[] points3d = [];
            Point2d[] points = [];
            // Reads inputs 0 and 1 together, returning the plane, the original points and their 2D
            // coordinates in that plane.
            access.GetPointsInPlane(0, 1, out plane, out points3d, out points);
            access.VerifyNonEmpty(points, "points");

            // Create the enclosing triangle
            if (!Triangle3d.TrySmallestEnclosingTriangle(points, 0, out var tri))
            {
                // On failure the error is reported and neither output is set.
                access.AddError("No Solution", "No smallest triangle could be fitted " +
                  "around these points.");
                return;
            }

            // Convert triangle from 2D to 3D
            var t = new Triangle(plane.PointAt(tri.A.X, tri.A.Y),
                                 plane.PointAt(tri.B.X, tri.B.Y),
                                 plane.PointAt(tri.C.X, tri.C.Y));

            // Verify which points are actually on the boundary
            var bounds = new List<int>();
            for (int i = 0; i < points.Length; i++)
            {
                // The 2D point is compared with the 2D triangle in the plane's own coordinates.
                // The distance threshold of 1e-12 counts only points lying essentially exactly on
                // an edge or corner.
                var pt = points[i].To3d();
                if (pt.DistanceTo(tri.ClosestPointOnBoundary(pt)) < 1e-12)
                    bounds.Add(i);
            }

            access.SetItem(0, t);
            // The indices are positions in the points input, for example 0 for the first default
            // point.
            access.SetTwig(1, bounds.ToArray(), null, null);
        }
    }
}
