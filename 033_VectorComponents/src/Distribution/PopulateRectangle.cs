/*
 * Fills a rectangle with a requested number of points using one of several generators. Each
 * generator works in world XY over the rectangle's own X and Y intervals, and Process then maps
 * every point into the rectangle's plane with a single plane-to-plane transform. White and
 * light-blue noise draw independent random coordinates, and light-blue noise is then relaxed by
 * RelaxPoints, which pushes points apart and clips them back into the domains. Blue noise, Van der
 * Corput and hexagonal tiling build an oversized set and pass it, with the target count, to
 * PseudoRandom.DilatePointsWithinRectangle. Fibonacci produces exactly count points.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using static Grasshopper2.Maths;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Distribution
{
    [Author("MaryK"), IoId("00000000-672b-4b27-87d1-8c0ffe82a5c4")]
    public sealed class PopulateRectangle : Component
    {
        public PopulateRectangle() : base(new Nomen("Populate Rectangle", "Generate a two-dimensional distribution of points within a rectangular region using different sampling algorithms.", "Vector", "Spread", 11, Rank.Obscure)) { }
        public PopulateRectangle(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddRectangle("Rectangle", "Rc", "Distribution boundary.", Grasshopper2.Parameters.Access.Item).Set(new Rectangle3d(Plane.WorldXY, new Point3d(-20, -10, 0), new Point3d(20, 10, 0)));
            inputs.AddInteger("Count", "Ct", "The number of points to generate.", new Grasshopper2.UI.UiInteger(500, 1, 1000), Grasshopper2.Parameters.Access.Item);
            inputs.AddEnum<NoiseType2D>("Algorithm", "Al", "Algorithm used to determine point set distribution", NoiseType2D.Fibonacci, Grasshopper2.Parameters.Access.Item);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Point distribution within region.", Grasshopper2.Parameters.Access.Twig);
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Rectangle3d region);
            access.GetItem(1, out int count);
            access.GetItem(2, out NoiseType2D algorithm);

            access.RectifyNonNegative(ref count, "count");

            if (!region.IsValid)
            {
                access.AddError("Invalid region.", "The region must be a valid rectangle.");
                return;
            }

            // A zero count gives an empty twig rather than an error.
            if (count <= 0)
            {
                access.SetTwig(0, Garden.TwigEmpty<Point3d>());
                return;
            }

            // Work within a known coordinate frame, regardless of the transformation defined by the plane:
            var rectangle = region; rectangle.RecenterPlane(0);
            var plane = rectangle.Plane; var planeXform = Transform.PlaneToPlane(Plane.WorldXY, plane);
            rectangle.Transform(planeXform);
            // X and Y are intervals along the rectangle's own plane axes, which a rigid
            // plane-to-plane transform leaves unchanged. MakeIncreasing orders them so that T0 ≤
            // T1, which the random ranges and the T1 tests in the stepping loops need.
            var xDomain = rectangle.X; xDomain.MakeIncreasing();
            var yDomain = rectangle.Y; yDomain.MakeIncreasing();

            Point3d[] points;
            switch (algorithm)
            {
                case NoiseType2D.WhiteNoise:
                    points = WhiteNoise(count, xDomain, yDomain);
                    break;
                case NoiseType2D.CalamineBlue:
                    points = LightBlueNoise(count, xDomain, yDomain, 2);
                    break;
                case NoiseType2D.MazarineBlue:
                    points = LightBlueNoise(count, xDomain, yDomain, 20);
                    break;
                case NoiseType2D.BlueNoiseOrderedThreshold:
                    points = BlueNoise(count, xDomain, yDomain, true);
                    break;
                case NoiseType2D.BlueNoiseStep:
                    points = BlueNoise(count, xDomain, yDomain, false);
                    break;
                case NoiseType2D.VanDerCorput:
                    points = VanDerCorputNoise(count, xDomain, yDomain);
                    break;
                case NoiseType2D.Fibonacci:
                    points = FibonacciHarmony(count, xDomain, yDomain);
                    break;
                case NoiseType2D.Hexagonal:
                    points = HexagonalHarmony(count, xDomain, yDomain);
                    break;
                default:
                    access.AddError("Invalid Algorithm", $"There is no noise algorthm associated with {algorithm}.");
                    return;
            }

            // The generators work in world XY with z = 0, so this one transform places every point
            // in the rectangle's plane.
            for (int i = 0; i < points.Length; i++)
            {
                points[i].Transform(planeXform);
            }

            access.SetTwig(0, points);
        }

        internal static Point3d[] WhiteNoise(int count, Interval xDomain, Interval yDomain)
        {
            var xrng = RandomEngine.Default.CreateInstance();
            // The y engine is built with the explicit seed 7, apart from the x engine, so the two
            // coordinate arrays come from separate generator instances.
            var yrng = new RandomEngine(RandomEngine.Default.Algorithm, 7).CreateInstance();
            var xs = xrng.CreateDoubleArray(count, xDomain.T0, xDomain.T1);
            var ys = yrng.CreateDoubleArray(count, yDomain.T0, yDomain.T1);
            var points = new Point3d[count];
            for (int i = 0; i < points.Length; i++)
            {
                points[i].X = xs[i];
                points[i].Y = ys[i];
                points[i].Z = 0.0;
            }
            return points;
        }

        /// <summary>
        /// Repeats the white-noise construction and then relaxes the points in place. Each pass
        /// moves a point by at most half of the neighbour radius used in RelaxPoints.
        /// </summary>
        internal static Point3d[] LightBlueNoise(int count, Interval xDomain, Interval yDomain, int iterations)
        {
            var xrng = RandomEngine.Default.CreateInstance();
            var yrng = new RandomEngine(RandomEngine.Default.Algorithm, 7).CreateInstance();
            var xs = xrng.CreateDoubleArray(count, xDomain.T0, xDomain.T1);
            var ys = yrng.CreateDoubleArray(count, yDomain.T0, yDomain.T1);
            var points = new Point3d[count];
            for (int i = 0; i < points.Length; i++)
            {
                points[i].X = xs[i];
                points[i].Y = ys[i];
                points[i].Z = 0.0;
            }
            for (int i = 0; i < iterations; i++) RelaxPoints(points, xDomain, yDomain, 0.5);
            return points;
        }
        internal static Point3d[] BlueNoise(int count, Interval xDomain, Interval yDomain, bool useOrderedThreshold)
        {
            // Determine the parameter for the Poisson Disk algorithm from the count.
            int amount = (int)(count * 1.25) + 25;
            Point3d[] results;
            // Poisson doesn't guarantee counts, so iterate until count is satisified, but checking is relatively cheap:
            while (true)
            {
                results = Point3d.CreateNoiseDistribution2D(amount, useOrderedThreshold, xDomain.T0, yDomain.T0, xDomain.T1, yDomain.T1);
                if (results.Length >= count) break;
                // Each retry grows the request by the larger of 25 percent or 25 points: count 100
                // starts at 150, then 187, then 233.
                amount = Math.Max((int)(amount * 1.25), amount + 25);
            }
            // The loop ensures at least count samples, and DilatePointsWithinRectangle receives
            // them together with the target count and the domain corner.
            PseudoRandom.DilatePointsWithinRectangle(ref results, count, xDomain, yDomain, new Point3d(xDomain.T0, yDomain.T0, 0));
            return results;
        }
        internal static Point3d[] VanDerCorputNoise(int count, Interval xDomain, Interval yDomain)
        {
            // Points occupy a square domain, but we need to work within for X and Y domains - this slight extra calculation
            // will result in a more even spread in rectangular domains that are non-square, yet contained within the square
            // unit interval area, where maximum side length defines the region.
            double area = xDomain.Length * yDomain.Length;
            // Points are generated over a square with the longer side, so the request is scaled by
            // the square's area over the rectangle's. Example 40 by 20 with count 500: factor =
            // 1600 / 800 = 2, so 1002 points are spread over a 40 by 40 square from the domain
            // corner, and roughly half fall within the rectangle.
            double factor = Math.Pow(Math.Max(xDomain.Length, yDomain.Length), 2) / area;

            PseudoRandom.VanDerCorputUnitSquare((int)(count * factor) + 2, out var xs, out var ys);
            var points = new Point3d[xs.Length];
            double resize = Math.Max(xDomain.Length, yDomain.Length);
            for (int i = 0; i < xs.Length; i++)
            {
                points[i] = new Point3d(xDomain.T0 + resize * xs[i], yDomain.T0 + resize * ys[i], 0);
            }

            PseudoRandom.DilatePointsWithinRectangle(ref points, count, xDomain, yDomain, new Point3d(xDomain.T0, yDomain.T0, 0));
            return points;
        }
        /// <summary>
        /// Scales the unit-square pattern independently along each axis, so exactly count points
        /// fill the rectangle with no oversizing or dilation, and the pattern is stretched in
        /// non-square domains.
        /// </summary>
        internal static Point3d[] FibonacciHarmony(int count, Interval xDomain, Interval yDomain)
        {
            PseudoRandom.FibonacciUnitSquare(count, out var xs, out var ys);
            var points = new Point3d[count];
            var dx = xDomain.Length;
            var dy = yDomain.Length;
            for (int i = 0; i < count; i++)
            {
                points[i] = new Point3d(xDomain.T0 + dx * xs[i], yDomain.T0 + dy * ys[i], 0);
            }
            return points;
        }
        internal static Point3d[] HexagonalHarmony(int count, Interval xDomain, Interval yDomain)
        {
            // Starts with a circumradius sized for about 25 percent more points than requested and
            // shrinks it by 10 percent per retry until the tiling fits count points. Example 40 by
            // 20 with count 500: estimate 650, circumRadius ≈ 0.688, dx ≈ 1.032, dy ≈ 1.192; 39
            // columns of 17 points fit, giving 663, so the first pass succeeds.
            int estimate = (int)(count * 1.25) + 25;
            // Given an estimate internal circumRadius, Hexagonal tiling is configured to yield points greater than our target:
            // NOTE - This circumradius-area relationship is derived from simple triangle geometry:
            double circumRadius = Math.Sqrt(xDomain.Length * yDomain.Length / (2.598076211353316 * estimate));
            Point3d[] results;
            while (true)
            {
                // For triangular/hexagonal tiling to yield a true tile, the X and Y offsets needed to shift each column
                // are expressed in terms of the internal circumRadius:
                // NOTE - This circumradius-distance relationship is derived from simple triangle geometry:
                double dx = 1.5 * circumRadius;
                double dy = Math.Sqrt(3.0) * circumRadius;
                // Approximate resultant dimensions and populate as many points can fit into the box:
                int columns = (int)(xDomain.Length / dx) + 2;
                int rows = (int)(yDomain.Length / dy) + 2;
                // Store points in an oversized array that is trimmed to fit the result:
                results = new Point3d[columns * rows];
                int count2 = 0;
                for (int i = 0; i < columns; i++)
                {
                    double x = xDomain.T0 + i * dx;
                    if (x > xDomain.T1) break;

                    // Odd columns shift up by half a row, which staggers neighbouring columns into
                    // a triangular arrangement.
                    double offsetY = i % 2 == 0 ? 0.0 : dy * 0.5;
                    for (int j = 0; j < rows; j++)
                    {
                        double y = yDomain.T0 + j * dy + offsetY;
                        if (y > yDomain.T1) break;

                        results[count2++] = new Point3d(x, y, 0);
                    }
                }
                Array.Resize(ref results, count2);
                if (results.Length >= count)
                {
                    break;
                }
                circumRadius *= 0.9;
            }
            PseudoRandom.DilatePointsWithinRectangle(ref results, count, xDomain, yDomain, new Point3d(xDomain.T0, yDomain.T0, 0));
            return results;
        }

        /// <summary>
        /// Moves points in place for one pass, and every force is computed from the old positions
        /// before any point moves. The neighbour radius is 1.5 times the radius of a disc whose
        /// area is the rectangle's area per point: 40 by 20 with 500 points gives about 1.07, and
        /// limitFactor 0.5 caps steps near 0.535.
        /// </summary>
        internal static void RelaxPoints(Point3d[] points, Interval xDomain, Interval yDomain, double limitFactor)
        {
            double cellArea = Math.Sqrt(xDomain.Length * yDomain.Length / (points.Length * Math.PI)) * 1.5;
            double limit = limitFactor * cellArea;

            var pointTree = CommonTrees.Point3Tree(points);

            var vectors = new Vector3d[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                var force = Vector3d.Zero; var locus = points[i];
                foreach (int index in pointTree.NearestItems(new Locus(locus), 8, 0.00000001, cellArea))
                {
                    var delta = locus - points[index];
                    double dist = delta.Length;
                    // The weight falls linearly from 1 at zero distance to 0 at cellArea, so
                    // nearer neighbours push harder.
                    float weight = (float)((cellArea - dist) / cellArea);
                    delta.Unitize();
                    force += weight * delta;
                }
                var forceLength = force.Length;
                if (forceLength > limit) force = limit * force / forceLength;
                vectors[i] = force;
            }

            for (int i = 0; i < points.Length; i++)
            {
                var final = points[i] + vectors[i];
                // Points pushed past an edge stop on it, which keeps relaxed points inside the
                // rectangle. Z stays 0 because every delta lies in the XY plane.
                final.X = final.X.Clip(xDomain.T0, xDomain.T1);
                final.Y = final.Y.Clip(yDomain.T0, yDomain.T1);
                points[i] = final;
            }
        }
    }
}
