/*
 * Builds a single NURBS surface from four corner points and a fifth bulge point, with the shape
 * set by an enum input. Process reads the six inputs, checks each corner against the bulge point
 * and dispatches on the method. The natural method fits a degree-2 surface through a 3×3 grid of
 * corners, edge midpoints and the bulge point. The arched method builds two arcs through the bulge
 * point between opposite edge midpoints, frames them with straight edge lines, and makes a network
 * surface using the document tolerances. The component supports the absolute and angular tolerance
 * pins for that reason.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using GrasshopperIO;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-c4a9-4c52-b8e6-84ff5737d587"), Author("ObleDor")]
    public sealed class SurfaceFrom5Points : Component, IPinCushion
    {
        public SurfaceFrom5Points() : base(
            new Nomen(
                name: "Surface From 5 Points",
                info: "Create a surface from four corner points and a bulge point.",
                chapter: "Surface", section: "Freeform",
                slot: 1, rank: Rank.Vital))
        { }

        public SurfaceFrom5Points(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            const Access scope = Access.Item;
            const Requirement requirement = Requirement.MustExist;

            inputs.AddPoint(
                "First Corner", "C1",
                "First corner of surface.",
                scope, requirement)
            .Set(new Point3d(0.0, 0.0, 0.0));

            inputs.AddPoint(
                "Second Corner", "C2",
                "Second corner of surface.",
                scope, requirement)
            .Set(new Point3d(1.0, 0.0, 0.0));

            inputs.AddPoint(
                "Third Corner", "C3",
                "Third corner of surface.",
                scope, requirement)
            .Set(new Point3d(1.0, 1.0, 0.0));

            inputs.AddPoint(
                "Fourth Corner", "C4",
                "Fourth corner of surface.",
                scope, requirement)
            .Set(new Point3d(0.0, 1.0, 1.0));

            inputs.AddPoint(
                "Bulge Point", "Bp",
                "Bulge point on surface interior.",
                scope, requirement)
            .Set(new Point3d(0.5, 0.5, 0.5));

            inputs.AddEnum<Surface5PointMethod>(
                "Bulge Method", "Mt",
                "Surface construction method.",
                Surface5PointMethod.Natural,
                scope, requirement);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Surface from corner and bulge points.");
        }

        /// <summary>
        /// Declares the tolerance pins this component accepts, since only the arched method reads
        /// both tolerances.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
                yield return AngularTolerancePin.Id;
            }
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Point3d cornerA);
            access.GetItem(1, out Point3d cornerB);
            access.GetItem(2, out Point3d cornerC);
            access.GetItem(3, out Point3d cornerD);
            access.GetItem(4, out Point3d bulge);
            access.GetItem(5, out Surface5PointMethod method);

            // Each corner is checked against the bulge point, because the bulge point lies inside
            // both constructions, at the centre of the natural grid and on both arcs.
            access.VerifyNonCoincident(cornerA, bulge, "first corner", "bulge");
            access.VerifyNonCoincident(cornerB, bulge, "second corner", "bulge");
            access.VerifyNonCoincident(cornerC, bulge, "third corner", "bulge");
            access.VerifyNonCoincident(cornerD, bulge, "fourth corner", "bulge");

            switch (method)
            {
                case Surface5PointMethod.Natural:
                    access.SetItem(0, CreateNaturalSurface(
                      cornerA,
                      cornerB,
                      cornerC,
                      cornerD,
                      bulge));
                    break;

                case Surface5PointMethod.Arched:
                    access.SetItem(0, CreateArchedSurface(
                      access,
                      cornerA,
                      cornerB,
                      cornerC,
                      cornerD,
                      bulge));
                    break;

                // Reached only for an enum value other than Natural or Arched, in which case no
                // surface is output.
                default:
                    access.AddError(
                      "Unknown surface construction method.",
                      string.Format("The value '{0}' is not a known surface construction method.", method));
                    break;
            }
        }

        private static Rhino.Geometry.NurbsSurface CreateNaturalSurface(params Point3d[] points)
        {
            // Row-major 3×3 grid: row 0 is C1, mid(C1,C2), C2; row 1 is mid(C1,C4), bulge,
            // mid(C2,C3); row 2 is C4, mid(C3,C4), C3. The corner order C1, C2, C3, C4 therefore
            // runs round the outline.
            var targets = new Point3d[]
            {
                At(points, 0),
                At(points, 0, 1),
                At(points, 1),

                At(points, 0, 3),
                At(points, 4),
                At(points, 1, 2),

                At(points, 3),
                At(points, 2, 3),
                At(points, 2),
            };

            // The arguments mean 3 by 3 points, degree 2 in both directions, and open in both. A
            // degree-2 surface through nine points passes through the bulge point at its centre.
            return Rhino.Geometry.NurbsSurface.CreateThroughPoints(
              targets,
              3,
              3,
              2,
              2,
              false,
              false);
        }

        private static Rhino.Geometry.NurbsSurface CreateArchedSurface(IDataAccess access, params Point3d[] p)
        {
            var curvesU = new Curve[3];
            var curvesV = new Curve[3];

            // The U family runs from edge C1–C2 to edge C4–C3, with the middle arc passing through
            // the bulge point between the midpoints of the other two edges.
            curvesU[0] = new LineCurve(At(p, 0), At(p, 1));
            curvesU[1] = new ArcCurve(new Arc(At(p, 0, 3), At(p, 4), At(p, 1, 2)));
            curvesU[2] = new LineCurve(At(p, 3), At(p, 2));

            // The V family crosses the U family: edge C1–C4, an arc from mid(C1,C2) through the
            // bulge point to mid(C3,C4), and edge C2–C3.
            curvesV[0] = new LineCurve(At(p, 0), At(p, 3));
            curvesV[1] = new ArcCurve(new Arc(At(p, 0, 1), At(p, 4), At(p, 2, 3)));
            curvesV[2] = new LineCurve(At(p, 1), At(p, 2));

            // The angle starts at its default value and is then filled from the angular tolerance,
            // and converted to radians for the Rhino call.
            access.GetTolerance(out double tol);
            var ang = default(Grasshopper2.Types.Numeric.Angle);
            access.GetTolerance(out ang);

            // The absolute tolerance serves both as the edge and the interior tolerance.
            var nurbs = Rhino.Geometry.NurbsSurface.CreateNetworkSurface(
                curvesU,
                1, 1,
                curvesV,
                1, 1,
                tol,
                tol,
                ang.Radians,
                out int errCode);

            // The error code is passed on under a shared title. The surface is returned even so,
            // which may be null when construction failed.
            NetworkSurface.ErrorToRuntimeMessage(access, "Failed bulge construction.", errCode);

            return nurbs;
        }

        private static Point3d At(Point3d[] points, int i)
        {
            return points[i];
        }

        private static Point3d At(Point3d[] points, int i, int j)
        {
            // Midpoint of the two points, e.g. (0,0,0) and (1,0,0) give (0.5,0,0).
            return 0.5 * points[i] + 0.5 * points[j];
        }
    }
}
