using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino;
using Rhino.Geometry;

using System;

namespace SurfaceComponents.Analysis
{
    /// <summary>
    /// The identifier is what saved documents use to find this component, so changing it breaks
    /// files that already contain it.
    /// </summary>
    [IoId("00000000-ec9f-4e28-96d3-222c57c344cc")]
    [Author("AldaNix")]
    public sealed class OsculatingCircles : Component
    {
        #region constructors

        public OsculatingCircles() : base(
          new Nomen(
            name: "Curvature Circles",
            info: "Compute finite fragments of the osculating circles at a surface locus.",
            chapter: "Surface",
            section: "Analysis",
            slot: 3))
        { }
        public OsculatingCircles(IReader reader) : base(reader) { }

        #endregion

        #region component methods

        protected override void AddInputs(InputAdder inputs)
        {
            var s = inputs.AddSurface("Surface", "Sf", "Surface to evaluate.");
            s.Set(Brep.CreateFromLoft(new Curve?[] {new ArcCurve(new Circle(new Point3d(0, 0, 0), 1)), new ArcCurve(new Circle(new Point3d(0, 0, 1), 2)), new ArcCurve(new Circle(new Point3d(0, 0, 2), 1.5)), new ArcCurve(new Circle(new Point3d(0, 0, 3), 2.5)), new ArcCurve(new Circle(new Point3d(0, 0, 4), 3)), new ArcCurve(new Circle(new Point3d(0, 0, 5), 1)), new ArcCurve(new Circle(new Point3d(0, 0, 6), 1.2)), new ArcCurve(new Circle(new Point3d(0, 0, 7), 0.5)) }, Point3d.Unset, Point3d.Unset, LoftType.Tight, false)[0]);
            var l = inputs.AddSurfaceLocus("Locus", "Lc", "Evaluation locus.");
            l.Set(SurfaceLocus.FromNormalised(new Point2d(0.5, 0.5)));
            // Limit is the total length of each output curve. Circles shorter than it are returned
            // whole, and longer ones are cut to an arc of this length.
            var limit = inputs.AddNumber("Limit", "Lm", "Maximum length of the  osculating circle/arc.");
            limit.Set(1000);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            var c1 = outputs.AddCurve("Circle 1", "C1", "Fragment of first osculating circle.");
            var c2 = outputs.AddCurve("Circle 2", "C2", "Fragment of second osculating circle.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItemWithSurfaceAssistant(0, out object? surface, out var sa);
            access.GetItem(1, out SurfaceLocus? locus);
            // When no limit is supplied, it is set to infinity, so the full circle branch is taken
            // for any finite radius.
            if (!access.GetItem(2, out double limit)) limit = double.PositiveInfinity;

            if (!sa.EvaluateCurvature(surface, locus, out var rhCurv))
            {
                access.AddError("Unsupported Surface", "The osculating circles could not be determined for this surface at this locus.");
                return;
            }

            // Index 0 and index 1 are the two principal directions. Each one gets its own fragment
            // from the same point and normal.
            access.SetItem(0, ResolveFragment(rhCurv.Point, rhCurv.Normal, rhCurv.Direction(0), rhCurv.Kappa(0), limit));
            access.SetItem(1, ResolveFragment(rhCurv.Point, rhCurv.Normal, rhCurv.Direction(1), rhCurv.Kappa(1), limit));
        }

        #endregion

        #region statics
        /// <summary>Resolves a proper curvature fragment out of a curvature direction and kappa value.</summary>
        /// <param name="point">Locus point.</param>
        /// <param name="normal">Surface normal at locus.</param>
        /// <param name="direction">Principal curvature direction.</param>
        /// <param name="kappa">Principal curvature.</param>
        internal static object ResolveFragment(Point3d point, Vector3d normal, Vector3d direction, double kappa, double limit)
        {
            // Flat direction.
            if (!RhinoMath.IsValidDouble(kappa) || Math.Abs(kappa) * limit < RhinoMath.SqrtEpsilon)
            {
                // In a flat direction no circle exists, so a straight segment centred on the point
                // is returned. With limit 1000, it runs 500 either side.
                direction.Unitize();
                double hLen = limit * 0.5;
                return new Line(point - direction * hLen, point + direction * hLen);
            }

            // Radius of curvature = 1/|κ|
            double r = 1.0 / Math.Abs(kappa);

            // The center of curvature lies at P + (1/κ)·N(p)
            var center = point + normal * (1.0 / kappa);

            // Circumference = 2π·r. If bigger than the limit then
            // find the half‐angle in radians that corresponds to (limit/2)
            double totalAngle = 2.0 * Math.PI * r;
            // Example: with r = 100, the circumference is about 628, which is at most 1000, so the
            // whole circle is returned.
            if (totalAngle <= limit)
            {
                // We can return a full circle at center, oriented so its XY‐plane
                // is spanned by the curvature direction and the normal.
                var circlePlane = new Plane(center, direction, normal);
                // The circle passes through the locus point because its centre sits exactly r away
                // along the normal.
                return new Circle(circlePlane, r);
            }
            else
            {
                // Arc half‐angle
                double half = 0.5 * limit / r;

                // We'll build an arc around the same osculating center.
                var circleForArc = new Circle(new Plane(center, -(Math.Sign(kappa) * normal), direction), r);
                // The arc spans ±half around the plane's x axis, and that axis points from the
                // centre back toward the locus. This keeps the point at the middle of the arc.
                // With r = 200 and limit 1000, half = 2.5 rad, which gives an arc length of 1000.
                return new Arc(circleForArc, new Interval(-half, half));
            }
        }
        #endregion
    }
}
