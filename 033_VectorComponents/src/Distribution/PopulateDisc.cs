/*
 * Fills a circle with a requested number of points. The points are first generated in the unit
 * disc at the world origin, then scaled by the radius and moved onto the circle's plane. Process
 * checks the circle and count, computes an oversampled request for the generators that start from
 * the square around the disc, and dispatches on the chosen algorithm. The square-based generators
 * reduce their samples with DilatePointsWithinCircle, while white noise, relaxed noise and the
 * Fibonacci pattern build count points directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Rhino.Geometry;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace VectorComponents.Distribution
{
    [GrasshopperIO.IoId("00000000-520b-43d9-9c09-a948d4649d95")]
    [Grasshopper2.Author("EvvaLia")]
    public sealed class PopulateDisc : Component
    {
        public PopulateDisc() : base
        (
            new Nomen("Populate Disc",
            "Generate a two-dimensional distribution of points within a disc region using different sampling algorithms.", "Vector", "Spread")
        )
        { }

        public PopulateDisc(GrasshopperIO.IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs
              .AddCircle("Circle", "Ci", "Distribution boundary.", Access.Item, Requirement.MustExist)
              .Set(new Circle(Plane.WorldXY, 10));

            inputs.AddInteger
            (
              "Count", "Ct", "The number of points to generate.",
              new UiInteger(500, 1, 1000), Access.Item, Requirement.MustExist
            );

            inputs.AddEnum
            (
              "Algorithm", "Al", "Algorithm used to determine point set distribution",
              NoiseType2D.Fibonacci, Access.Item, Requirement.MustExist
            );
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Point distribution within region.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            // Collect inputs.
            access.GetItem(DataId.P0, out Circle region);
            access.GetItem(DataId.P1, out int count);
            access.GetItem(DataId.P2, out NoiseType2D algorithm);

            access.RectifyNonNegative(ref count, "count");
            access.GetTolerance(out double tolerance);

            if (!region.IsValid)
            {
                access.AddError("Invalid region.", "The region must be a valid circle.");
                return;
            }

            if (count <= 0)
            {
                access.SetTwig(DataId.P0, Garden.TwigEmpty<Point3d>());
                return;
            }

            // The square [-1,1]² has 4/π times the disc's area, so this many square samples leaves
            // about count × 1.15 plus a margin inside the disc. Count 500 gives 757.
            int adjusted = (int)(count * 4.0 / Math.PI * 1.15) + 25;

            Point3d[] points = null;
            switch (algorithm)
            {
                case NoiseType2D.WhiteNoise:
                    points = WhiteNoise(count);
                    break;
                case NoiseType2D.CalamineBlue:
                    points = LightBlueNoise(count, 2);
                    break;
                case NoiseType2D.MazarineBlue:
                    points = LightBlueNoise(count, 20);
                    break;
                case NoiseType2D.BlueNoiseOrderedThreshold:
                    points = BlueNoise(count, adjusted, true);
                    break;
                case NoiseType2D.BlueNoiseStep:
                    points = BlueNoise(count, adjusted, false);
                    break;
                case NoiseType2D.VanDerCorput:
                    points = VanDerCorputNoise(count, adjusted);
                    break;
                case NoiseType2D.Fibonacci:
                    points = FibonacciHarmony(count);
                    break;
                case NoiseType2D.Hexagonal:
                    points = HexagonalHarmony(count, adjusted);
                    break;
                default:
                    access.AddError("Invalid Algorithm", $"There is no noise algorithm associated with {algorithm}.");
                    return;
            }

            // Transform products apply right to left. Points are first scaled about the origin by
            // the radius, then carried from world XY onto the circle plane, whose origin is the
            // centre.
            Transform xform
              = Transform.PlaneToPlane(Plane.WorldXY, region.Plane)
              * Transform.Scale(Point3d.Origin, region.Radius);

            for (int i = 0; i < points.Length; i++)
                points[i].Transform(xform);

            access.SetTwig(DataId.P0, points);
        }

        #region distributions

        /// <summary>
        /// Uniform random points in the unit disc, built in polar form from two independent random
        /// arrays: radii from the default engine, and angles from a second engine built with the
        /// argument 7.
        /// </summary>
        private static Point3d[] WhiteNoise(int count)
        {
            Random rRandom = Grasshopper2.Types.Random.RandomEngine.Default.CreateInstance();
            Random thetaRandom = new Grasshopper2.Types.Random.RandomEngine(Grasshopper2.Types.Random.RandomEngine.Default.Algorithm, 7).CreateInstance();

            double[] rs = rRandom.CreateDoubleArray(count, 0, 1);
            double[] thetas = thetaRandom.CreateDoubleArray(count, 0, 2 * Math.PI);

            Point3d[] points = new Point3d[count];
            for (int i = 0; i < points.Length; i++)
            {
                // The square root makes the density uniform by area. u = 0.25 gives r = 0.5, so
                // the inner half-radius disc, which is a quarter of the area, receives a quarter
                // of the points.
                double r = Math.Sqrt(rs[i]);

                points[i] = new Point3d(r * Math.Sin(thetas[i]), r * Math.Cos(thetas[i]), 0);
            }

            return points;
        }

        /// <summary>
        /// Runs RelaxPoints on a white-noise set, 2 or 20 passes as chosen in Process, with each
        /// move capped at a quarter of the relaxation radius.
        /// </summary>
        private static Point3d[] LightBlueNoise(int count, int iterations)
        {
            Point3d[] points = WhiteNoise(count);

            for (int iteration = 0; iteration < iterations; iteration++)
                RelaxPoints(points, 0.25);

            return points;
        }

        /// <summary>
        /// Retries with a larger request until the dilation yields exactly count points. adjusted
        /// grows each time by the larger of 25% or 25, for example from 757 to 946.
        /// </summary>
        private static Point3d[] BlueNoise(int count, int adjusted, bool useOrderedThreshold)
        {
            while (true)
            {
                Point3d[] circlePoints = Point3d.CreateNoiseDistribution2D(adjusted, useOrderedThreshold, -1, -1, 1, 1);

                PseudoRandom.DilatePointsWithinCircle(ref circlePoints, count, Point3d.Origin, 1);

                if (circlePoints.Length == count)
                    return circlePoints;

                adjusted = (int)Math.Max(adjusted * 1.25, adjusted + 25);
            }
        }

        /// <summary>
        /// Makes a single attempt and returns whatever set the dilation yields, with no retry loop.
        /// </summary>
        private static Point3d[] VanDerCorputNoise(int count, int adjusted)
        {
            PseudoRandom.VanDerCorputUnitSquare(adjusted, out double[] xs, out double[] ys);

            Point3d[] circlePoints = new Point3d[adjusted];
            // Maps unit-square samples onto the square [-1,1]² around the unit disc.
            for (int i = 0; i < circlePoints.Length; i++)
                circlePoints[i] = new Point3d((2 * xs[i]) - 1, (2 * ys[i]) - 1, 0);

            PseudoRandom.DilatePointsWithinCircle(ref circlePoints, count, Point3d.Origin, 1);

            return circlePoints;
        }

        private static Point3d[] FibonacciHarmony(int count)
        {
            PseudoRandom.FibonacciUnitDisc(count, out double[] xs, out double[] ys);

            Point3d[] output = new Point3d[count];
            for (int i = 0; i < output.Length; i++)
                output[i] = new Point3d(xs[i], ys[i], 0);

            return output;
        }

        private static Point3d[] HexagonalHarmony(int count, int adjusted)
        {
            // Reuses the rectangle component's hexagonal lattice over [-1,1]², requested with the
            // oversampled count.
            Point3d[] circlePoints = PopulateRectangle.HexagonalHarmony(adjusted, new Interval(-1, 1), new Interval(-1, 1));

            PseudoRandom.DilatePointsWithinCircle(ref circlePoints, count, Point3d.Origin, 1);

            return circlePoints;
        }

        /// <summary>
        /// Disc version of the relaxation pass. Pushes are computed from the unchanged positions
        /// and applied afterwards, and any point pushed outside the unit circle is projected back
        /// onto it.
        /// </summary>
        internal static void RelaxPoints(Point3d[] points, double limitFactor)
        {
            // The interaction radius is sqrt(1/n) × 1.5. For 500 points this is about 0.067, and
            // the 0.25 limit factor from LightBlueNoise caps each move near 0.017.
            double maximumRelaxation = Math.Sqrt(1.0 / points.Length) * 1.5;
            double relaxLimit = limitFactor * maximumRelaxation;

            var tree = CommonTrees.Point3Tree(points);

            Vector3d[] adjusts = new Vector3d[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                Vector3d adjust = Vector3d.Zero;

                Point3d point0 = points[i];
                // The tree query uses 8 as the item count and maximumRelaxation as the search
                // distance.
                IEnumerable<int> nearby = tree.NearestItems(new Locus(point0), 8, 0.00000001, maximumRelaxation);

                foreach (int index in nearby)
                {
                    Vector3d toLocal = point0 - points[index];
                    double localLength = toLocal.Length;

                    // Linear falloff from weight 1 at zero distance to 0 at maximumRelaxation.
                    float localWeight = (float)((maximumRelaxation - localLength) / maximumRelaxation);

                    toLocal.Unitize();
                    adjust += localWeight * toLocal;
                }

                double length = adjust.Length;
                if (length > relaxLimit)
                    adjust = relaxLimit * adjust / length;

                adjusts[i] = adjust;
            }

            for (int i = 0; i < points.Length; i++)
            {
                Point3d adjusted = points[i] + adjusts[i];

                double lengthSq = (adjusted.X * adjusted.X) + (adjusted.Y * adjusted.Y);
                // A point beyond the unit circle is pulled radially back onto it; z is left
                // untouched.
                if (lengthSq > 1)
                {
                    double length = Math.Sqrt(lengthSq);

                    adjusted.X /= length;
                    adjusted.Y /= length;
                }

                points[i] = adjusted;
            }
        }

        #endregion
    }
}
