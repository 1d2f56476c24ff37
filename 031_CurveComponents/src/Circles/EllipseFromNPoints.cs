/*
 * Fits an ellipse to a list of points and reports how far the points lie from it. Three points
 * give the exact circle through them. More points are fitted to a plane, mapped onto world XY and
 * flattened, fitted there, and the ellipse plane is mapped back. The deviation sums each original
 * point's distance to the curve.
 */
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Data;
using System;
using System.Linq;

namespace CurveComponents.Circles
{
    [Author("ObleDor")]
    [IoId("00000000-6cc7-407f-8003-d13beed33fbd")]
    public sealed class EllipseFromNPoints : Grasshopper2.Components.Component
    {
        public EllipseFromNPoints() : base(new Nomen("Ellipse N Points", "Fit an ellipse to a collection of points.", "Curve", "Conic", 55, Rank.Normal, "elL"))
        { }

        public EllipseFromNPoints(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Points", "Pt", "Points to fit.", Access.Twig, Requirement.MustExist)
                .Set(new Point3d(1, 0, 0), new Point3d(0.5, 0.8, 0), new Point3d(0, 1, 0), new Point3d(-0.5, 0.5, 0), new Point3d(-0.5, -0.25, 0));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Ellipse", "El", "Ellipse fitted to points.");
            outputs.AddNumber("Deviation", "Dv", "Total deviation between ellipse and input points.");
        }
        protected override void Process(IDataAccess access)
        {
            // Starts as default because TryFitEllipseToPoints takes it by ref, which needs a
            // definitely assigned variable.
            Ellipse ellipse = default;
            access.GetTwig<Point3d>(0, out Twig<Point3d> twig);
            var points = twig.NonNullItems.ToArray();
            if (points.Length < 3)
            {
                access.AddError("Insufficient Points", "At least three points are needed to fit an ellipse.");
                return;
            }
            // Exactly three points always lie on the circle through them, so the deviation is set
            // to zero without any fitting.
            if (points.Length == 3)
            {
                var circle = new Circle(points[0], points[1], points[2]);
                access.SetItem(0, circle);
                access.SetItem(1, 0.0);
                return;
            }
            // A Failure or Inaccurate plane fit stops with its own error, and any other result
            // continues.
            var result = Plane.FitPlaneToPoints(points, out Plane p);
            switch (result)
            {
                case PlaneFitResult.Failure:
                    access.AddError("Invalid Points", "No plane could be fitted through the points.");
                    return;
                case PlaneFitResult.Inaccurate:
                    access.AddError("Ambiguous Points", "No unambiguous plane could be fitted through the points.");
                    return;
            }
            // Each point is re-expressed relative to the fitted plane p as world XY coordinates. Z
            // is then zeroed so that out-of-plane scatter is dropped before the 2D fit. This
            // overwrites the points array in place.
            var xform = Transform.PlaneToPlane(p, Plane.WorldXY);
            for (int i = 0; i < points.Length; i++)
            {
                var pt = xform * points[i];
                pt.Z = 0;
                points[i] = pt;
            }
            bool isOk = Ellipse.TryFitEllipseToPoints(points, ref ellipse);
            if (!isOk)
            {
                access.AddError("Invalid Points", "No ellipse could be fitted through the points.");
                return;
            }
            var pl = ellipse.Plane;
            // The fitted ellipse lies in world XY, so its plane is mapped back onto p; Plane is a
            // struct, hence the copy, transform and reassign.
            pl.Transform(Transform.PlaneToPlane(Plane.WorldXY, p));
            ellipse.Plane = pl;
            var ell = ellipse.ToNurbsCurve();
            // Radii within 1e-8 of each other are output as a Circle with their average radius,
            // while ell is still used for the deviation below.
            if (Math.Abs(ellipse.Radius1 - ellipse.Radius2) < 1e-8)
            {
                access.SetItem(0, new Circle(ellipse.Plane, 0.5 * ellipse.Radius1 + 0.5 * ellipse.Radius2));
            }
            else
            {
                access.SetItem(0, ell);
            }
            double fitness = 0;

            // Distances are measured from twig.NonNullItems again because the points array now
            // holds the flattened copies, not the original positions.
            foreach (var point in twig.NonNullItems)
            {
                ell.ClosestPoint(point, out double t);
                fitness += point.DistanceTo(ell.PointAt(t));
            }

            access.SetItem(1, fitness);
        }
    }
}
