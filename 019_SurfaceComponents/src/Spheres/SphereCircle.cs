/*
 * Fits a sphere through a circle and one extra point. Process samples three points on the circle,
 * adds the extra point, and passes all four to RhinoCommon's sphere fit. A warning is raised when
 * the fit is invalid, for example when the point lies in the circle's plane.
 */
using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace SurfaceComponents.Spheres
{
    /// <summary>
    /// Create a sphere out of a circle and a point.
    /// </summary>
    [IoId("00000000-c3f3-4600-b3c2-7752217fe524"), Author("ObleDor")]
    public sealed class SphereCircle : Component
    {
        public SphereCircle()
            : base(
                new Nomen(
                    "Sphere Circle",
                    "Create a sphere out of a circle and a point.",
                    "Surface", "Primitive",
                    21, Rank.Important)) { }

        public SphereCircle(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Point", "Pt", "Point for sphere.").Set(
                new Point3d(0, 0, 1));
            inputs.AddCircle("Circle", "Ci", "Circle for sphere.").Set(
                new Circle(Plane.WorldXY, 1.0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSphere("Sphere", "Sp", "Sphere coincident with circle and point.");
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs.
            access.GetItem(0, out Point3d pt);
            // The three samples are spread around the circle at 0, 0.66π and 1.32π. Any three
            // distinct points on the circle pin down the circle, so the spacing does not need to
            // be exact.
            access.GetItem(1, out Circle ci);

            // Sphere.
            Sphere s = Sphere.FitSphereToPoints(new[]
            {
                ci.PointAt(0.0),
                ci.PointAt(0.66 * Math.PI),
                ci.PointAt(1.32 * Math.PI),
                pt
            });
            // The sphere is still written to the output after this warning, so downstream code can
            // receive an invalid sphere.
            if (!s.IsValid)
                access.AddWarning("Unfittable inputs.", "Sphere could not be fitted to circle and point.");

            // Output.
            access.SetItem(0, s);
        }
    }
}
