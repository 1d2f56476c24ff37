/*
 * Fits a least-squares sphere to a list of points and reports how far the points stray from it.
 * Process collects the non-null points as one list and stops with an error if fewer than two
 * remain or the fit is invalid. MeasureDeviation then computes the average absolute deviation and
 * the largest deviation. The largest deviation keeps its sign, so it shows which side of the
 * surface that point lies on.
 */
using System;
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace SurfaceComponents.Spheres
{
    /// <summary>
    /// Fit a sphere to a collection of points.
    /// </summary>
    [IoId("00000000-3aab-4565-9a2e-56f1317ddc45"), Author("ObleDor")]
    public sealed class SphereNPoints : Component
    {
        /// <summary>
        /// Fit a sphere to a collection of points.
        /// </summary>
        public SphereNPoints()
        : base(
            new Nomen(
                "Sphere N Points",
                "Fit a sphere to a collection of points.",
                "Surface", "Primitive",
                20, Rank.Obscure))
        { }

        public SphereNPoints(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Twig access passes the whole list of points into a single Process call instead of
            // one point at a time.
            inputs.AddPoint("Points", "Pt", "Points to fit sphere to.", Access.Twig).Set(
                Point3d.Origin, new Point3d(1, 0, 0), new Point3d(1, 1, 0),
                new Point3d(0.5, 0.5, -1), new Point3d(1, 1, 1));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSphere("Sphere", "Sp", "Sphere fitted to input points.");
            outputs.AddNumber("Average Deviation", "Ad", "The average deviation of all points.");
            outputs.AddNumber("Maximum Deviation", "Md", "The highest (signed) deviation amongst all points.");
        }

        protected override void Process(IDataAccess access)
        {
            // Input.
            access.GetTwig(0, out Twig<Point3d> pts_in);
            // Null entries are dropped before the count check, so only real points count toward
            // the minimum of two.
            Point3d[] pts = pts_in.NonNullItems.ToArray();

            // Protection.
            if (pts.Length < 2)
            {
                access.AddError("Insufficient points.", "A sphere cannot be fitted to fewer than two points.");
                return;
            }

            // Sphere.
            Sphere sphere = Sphere.FitSphereToPoints(pts);
            // Only a valid sphere reaches MeasureDeviation and the outputs; both failure paths
            // return with no outputs set.
            if (!sphere.IsValid)
            {
                access.AddError("Unfittable points.", "Sphere could not be fitted to points.");
                return;
            }

            // Deviation.
            MeasureDeviation(sphere, pts, out double average, out double maximum);

            // Output.
            access.SetItem(0, sphere);
            access.SetItem(1, average);
            access.SetItem(2, maximum);
        }

        /// <summary>
        /// Measure the deviation of the points from the sphere.
        /// </summary>
        private static void MeasureDeviation(Sphere sphere, Point3d[] points, out double average, out double maximum)
        {
            // Initialisation.
            average = 0;
            // Starting at zero means that if every point lies exactly on the sphere, the maximum
            // reported is 0.
            maximum = 0;

            Point3d c = sphere.Center;

            // Distance calculation.
            for (int i = 0; i < points.Length; i++)
            {
                // The deviation is positive for points outside the sphere and negative for points
                // inside.
                double d = points[i].DistanceTo(c) - sphere.Radius;

                average += Math.Abs(d);

                // Magnitudes are compared but the signed value is stored. For deviations of 0.2
                // and -0.3, the maximum becomes -0.3.
                if (Math.Abs(d) > Math.Abs(maximum))
                    maximum = d;
            }

            // Process guarantees at least two points here, so this division is never by zero.
            average = average / points.Length;
        }
    }
}
