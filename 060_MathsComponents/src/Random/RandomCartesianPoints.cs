/*
 * Builds a point cloud by sampling three continuous distributions Count times each, one
 * distribution per plane axis. The i-th samples of the three axes become the plane coordinates of
 * the i-th point. Each axis draws from its own engine, using the input algorithm and a seed
 * derived from the input seed, so the three streams differ but stay reproducible for a given seed.
 * With the default inputs, X follows a power-shaped distribution on [-1, 1], Y is uniform on [-1,
 * 1] and Z is fixed at 0, which gives a flat cloud in the world XY plane.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Random
{
    /// <summary>
    /// This class implements the random Cartesian point generation component.
    /// It inherits from a base class of type Grasshopper2.Components.Component.
    /// </summary>
    [IoId("00000000-d602-45d4-bb88-193048a85e7f")]
    [Author("SamT")]
    public sealed class RandomCartesianPoints : Component
    {
        public RandomCartesianPoints() : base(new Nomen("Random Cartesian Points",
                                                        "Generate a cloud of random points in three-dimensional Cartesian space.",
                                                        "Maths", "Random", 2, rank: Rank.Normal))
        { }

        public RandomCartesianPoints(IReader reader) : base(reader)
        { }

        /// <inheritdoc />
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddInteger("Count", "N", "Number of points to generate.", new UiInteger(200, 1, 1000));
            inputs.AddPlane("Plane", "Pl", "Base coordinate plane.").Set(Plane.WorldXY);
            inputs.AddContinuous("X Distribution", "Xd", "Continuous distribution of point X coordinates.").Set(ContinuousDistribution.CreateUPower(-1.0d, 1.0d, 1));
            inputs.AddContinuous("Y Distribution", "Yd", "Continuous distribution of point Y coordinates.").Set(ContinuousDistribution.CreateUniform(-1.0d, 1.0d));
            // A uniform range from 0 to 0 keeps every Z sample at zero unless the user supplies
            // another distribution.
            inputs.AddContinuous("Z Distribution", "Zd", "Continuous distribution of point Z coordinates.").Set(ContinuousDistribution.CreateUniform(0.0d, 0.0d));
            inputs.AddRandom();
        }

        /// <inheritdoc />
        protected override void AddOutputs(OutputAdder outputs)
            => outputs
              .AddPoint("Random Points", "Pt", "Pseudo-random point cloud.", Access.Twig)
                ;

        /// <inheritdoc />
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out int n);
            access.GetItem(1, out Plane baseplane);
            access.GetItem(2, out ContinuousDistribution cu);
            access.GetItem(3, out ContinuousDistribution cv);
            access.GetItem(4, out ContinuousDistribution cw);
            access.GetItem(5, out Grasshopper2.Types.Random.RandomEngine rand);

            access.RectifyNonNegative(ref n, "n");

            // After rectifying, only zero is expected here; the empty twig ends the solution
            // before any engines are built.
            if (n <= 0) { access.SetTwig(0, Garden.TwigEmpty<Point3d>()); return; }

            // Create new random engines to separate random number streams from each other.
            int su = rand.Seed;
            int sv = rand.Seed;
            int sw = rand.Seed;

            // The seeds become seed·p300 + p301 and seed·p500 + p501, where p300 and p301 are the
            // values of NthPrime(300) and NthPrime(301). If all three seeds were equal, two axes
            // with identical distributions could draw identical arrays and put every point on a
            // diagonal. In an unchecked context the int arithmetic wraps on overflow.
            sv = sv * Maths.NthPrime(300) + Maths.NthPrime(301);
            sw = sw * Maths.NthPrime(500) + Maths.NthPrime(501);

            double[] u = cu.CreateSamplingConsistent(new Grasshopper2.Types.Random.RandomEngine(rand.Algorithm, su), n);
            double[] v = cv.CreateSamplingConsistent(new Grasshopper2.Types.Random.RandomEngine(rand.Algorithm, sv), n);
            double[] w = cw.CreateSamplingConsistent(new Grasshopper2.Types.Random.RandomEngine(rand.Algorithm, sw), n);

            Point3d[] pts = new Point3d[n];
            // PointAt(u, v, w) returns origin + u·XAxis + v·YAxis + w·ZAxis, so the samples act as
            // plane coordinates, not world ones.
            for (int i = 0; i < n; i++) { pts[i] = baseplane.PointAt(u[i], v[i], w[i]); }

            access.SetTwig(0, pts);
        }
    }
}
