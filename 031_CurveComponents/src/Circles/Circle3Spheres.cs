/*
 * Fits a plane through the three sphere centres, writes each centre as plane parameters plus a
 * non-negative radius, and solves for a circle in those 2D coordinates with
 * ApollonianCircle.Apollonius, passing true for all three flags. It then maps the result back to a
 * 3D centre. The fitted plane is held in a DataCache that Process fills and then passes by
 * reference to Project, so the plane fit must happen before any projection. A failed fit stops
 * with an error, while an inaccurate fit only warns and the solve still runs.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Rhino.Geometry;
using Grasshopper2.UI;
using GrasshopperIO;

namespace CurveComponents.Circles
{
    /// <summary>
    /// This class describes a component.
    /// An instance of this class will be created for every component on the sketch surface.
    /// </summary>
    [IoId("00000000-50ce-45be-813d-583fb441fbb2")]
    [Author("ObleDor")]
    public sealed class Circle3Spheres : Component
    {
        /// <summary>
        /// Initializes a new instance of the Circle3Spheres class.
        /// </summary>
        public Circle3Spheres()
          : base(new Nomen("Circle 3 Spheres", "Create the smallest circle which fully surrounds three spheres.", "Curve", "Conic", 10, Rank.Obscure))
        {
        }

        /// <summary>
        /// Reading constructor.
        /// </summary>
        public Circle3Spheres(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // All three default centres lie at z = 0, so the default plane fit is exact.
            inputs.AddSphere("First Sphere", "Pa", "First sphere to encompass.", Access.Item).Set(new Sphere(new Point3d(2,0,0),2));
            inputs.AddSphere("Second Sphere", "Pb", "Second sphere to encompass.", Access.Item).Set(new Sphere(new Point3d(0,1.5,0),1.5));
            inputs.AddSphere("Third Sphere", "Pc", "Third sphere to encompass.", Access.Item).Set(new Sphere(new Point3d(2,1.5,0),2.5));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCircle("Circle", "Ci", "Smallest circle surrounding all three input spheres.", Access.Item);
        }

        private struct DataCache { public Plane plane; }

        protected override void Process(IDataAccess access)
        {
            DataCache data = default;

            _ = access.GetItem(0, out Sphere sa);
            _ = access.GetItem(1, out Sphere sb);
            _ = access.GetItem(2, out Sphere sc);

            switch (Plane.FitPlaneToPoints(new Point3d[] { sa.Center, sb.Center, sc.Center }, out data.plane))
            {
                case PlaneFitResult.Failure: access.AddError("Invalid inputs.", "No valid plane could be fitted through all three sphere centres."); return;
                case PlaneFitResult.Inaccurate: access.AddWarning("Ambiguous inputs.", "No unambiguous plane could be fitted through all three sphere centres, result will be underconstrained."); break;
            }

            (double s, double t, double r) a = Project(sa.Center, sa.Radius, ref data);
            (double s, double t, double r) b = Project(sb.Center, sb.Radius, ref data);
            (double s, double t, double r) c = Project(sc.Center, sc.Radius, ref data);

            (double s, double t, double r) d = ApollonianCircle.Apollonius(a, b, c, true, true, true);
            // PointAt turns the solved s and t back into a 3D point on the fitted plane, and that
            // point is used as the circle centre.
            access.SetItem(0, new Circle(data.plane.PointAt(d.s, d.t), d.r));
        }

        static (double s, double t, double r) Project(Point3d centre, double radius, ref DataCache a)
        {
            // The success flag of ClosestParameter is ignored. The s and t values place the centre
            // in plane coordinates. Because the plane passes through the centres, each sphere's
            // section in it is a circle with the full sphere radius.
            _ = a.plane.ClosestParameter(centre, out double s, out double t);
            // A negative radius counts as positive, so -2 becomes 2.
            double r = Math.Abs(radius);
            return (s, t, r);
        }
    }
}
