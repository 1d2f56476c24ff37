/*
 * Generates a requested number of points on a sphere's surface with one of several generators that
 * work around the unit sphere at the world origin. Process validates the inputs, dispatches on the
 * algorithm and maps the unit result onto the input sphere with one transform. The two light-blue
 * variants start from white noise and call RelaxPoints, which pushes each point off its close
 * neighbours and re-projects it to unit length. BlueNoise wraps a flat longitude-latitude sample
 * onto the sphere and trims the excess with RemovePoints before relaxing.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Collections;

namespace VectorComponents.Distribution
{
    [Author("JohnS"), IoId("00000000-7bb6-46e6-864d-838a264d472f")]
    public sealed class PopulateOnSphere : Component
    {
        public PopulateOnSphere() : base(new Nomen("Populate On Sphere", "Generate a two-dimensional distribution of points on the surface of a sphere using different sampling algorithms.", "Vector", "Spread", 11, Rank.Obscure)) { }
        public PopulateOnSphere(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddSphere("Sphere", "Sp", "Distribution boundary.", Grasshopper2.Parameters.Access.Item).Set(new Sphere(Plane.WorldXY, 10.0));
            inputs.AddInteger("Count", "Ct", "The number of points to generate.", new Grasshopper2.UI.UiInteger(500, 1, 1000), Grasshopper2.Parameters.Access.Item);
            inputs.AddEnum<NoiseTypeSphere>("Algorithm", "Al", "Algorithm used to determine point set distribution", NoiseTypeSphere.Fibonacci, Grasshopper2.Parameters.Access.Item);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Point distribution on the given sphere.", Grasshopper2.Parameters.Access.Twig);
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Sphere boundary);
            access.GetItem(1, out int count);
            access.GetItem(2, out NoiseTypeSphere algorithm);

            access.RectifyNonNegative(ref count, "count");
            access.GetTolerance(out double tol);

            if (!boundary.IsValid)
            {
                access.AddError("Invalid Sphere", "The sphere may not be invalid.");
                return;
            }

            if (count <= 0)
            {
                access.SetTwig(0, Garden.TwigEmpty<Point3d>());
                return;
            }

            Point3d[] points = null;
            switch (algorithm)
            {
                case NoiseTypeSphere.WhiteNoise:
                    points = WhiteNoise(count);
                    break;
                // The two blue variants differ only in the number of relaxation passes over the
                // same white noise: 2 versus 20.
                case NoiseTypeSphere.CalamineBlue:
                    points = LightBlueNoise(count, 2);
                    break;
                case NoiseTypeSphere.MazarineBlue:
                    points = LightBlueNoise(count, 20);
                    break;
                case NoiseTypeSphere.Kogan:
                    points = KoganHarmony(count);
                    break;
                case NoiseTypeSphere.Fibonacci:
                    points = FibonacciHarmony(count);
                    break;
                default:
                    access.AddError("Invalid Algorithm", $"There is no noise algorithm associated with {algorithm}.");
                    return;
            }

            // Rhino applies the right-hand factor first, so points are scaled by the radius about
            // the origin and then carried to the equatorial plane, whose origin is the sphere
            // centre. For radius 10 centred at (5,0,0) with world axes, (0,0,1) becomes (0,0,10),
            // then (5,0,10).
            var xform = Transform.PlaneToPlane(Plane.WorldXY, boundary.EquatorialPlane) * Transform.Scale(Point3d.Origin, boundary.Radius);
            for (int i = 0; i < points.Length; i++)
            {
                points[i].Transform(xform);
            }

            access.SetTwig(0, points);
        }

        /// <summary>
        /// Drawing the sine of latitude uniformly from [-1, 1] gives an even density per unit of
        /// sphere area instead of crowding the poles. Example: lats[i] = 0.5 gives latitude π/6, so
        /// z = 0.5 on a ring of radius cos(π/6) ≈ 0.866.
        /// </summary>
        private static Point3d[] WhiteNoise(int count)
        {
            var latRng = RandomEngine.Default.CreateInstance();
            var lonRng = new RandomEngine(RandomEngine.Default.Algorithm, 7).CreateInstance();
            var lats = latRng.CreateDoubleArray(count, -1.0, +1.0);
            var lons = lonRng.CreateDoubleArray(count, 0.0, Math.PI * 2.0);
            var points = new Point3d[count];
            for (int i = 0; i < points.Length; i++)
            {
                var lat = Math.Asin(lats[i]);
                points[i] = new Point3d(
                    Math.Cos(lat) * Math.Cos(lons[i]),
                    Math.Cos(lat) * Math.Sin(lons[i]),
                    Math.Sin(lat));
            }
            return points;
        }

        private static Point3d[] LightBlueNoise(int count, int iterations)
        {
            var points = WhiteNoise(count);
            for (int i = 0; i < iterations; i++) RelaxPoints(points, 0.25);
            return points;
        }
        private static Point3d[] BlueNoise(int count, bool useOrderedThreshold)
        {
            const double LAT_CUTOFF = 1e-16;

            // Requests count / 0.65 flat samples (100 gives 153) because wrapping onto the sphere
            // discards some of them. If too few come back, it asks again with the shortfall added
            // (153 wanted, 140 returned, 166 next) until the sampler yields enough.
            int target = (int)(count / 0.65);
            int amount = target;
            Point3d[] hexes;

            while (true)
            {
                hexes = Point3d.CreateNoiseDistribution2D(amount, useOrderedThreshold, -Math.PI, -Math.PI / 2, +Math.PI, +Math.PI / 2);
                if (hexes.Length >= target) break;
                amount += target - hexes.Length;
            }

            var planar = new List<Point3d>(hexes.Length);
            var sphere = new Sphere(Plane.WorldXY, 1.0);
            for (int i = 0; i < hexes.Length; i++)
            {
                double x = hexes[i].X;
                double y = hexes[i].Y;

                // Dividing x by cos(latitude) turns the flat coordinate into a longitude, as when
                // inverting a sinusoidal projection, and results beyond ±π are dropped. Example: x
                // = 1.0 at latitude π/3 gives 2.0 and is kept, while x = 2.0 gives 4.0 and is
                // dropped. LAT_CUTOFF skips the near-zero divisor at the poles.
                double cosLat = Math.Cos(y);
                if (cosLat < LAT_CUTOFF) continue;
                
                x /= cosLat;
                if (x < -Math.PI || x > Math.PI) continue;

                planar.Add(sphere.PointAt(x, y));
            }

            // RemovePoints trims the list toward count, then 100 passes with the full cellArea
            // step limit even out the spacing.
            RemovePoints(planar, count);
            var results = planar.ToArray();
            for (int i = 0; i < 100; i++) RelaxPoints(results, 1.0);
            return results;
        }
        /// <summary>
        /// Walks a single spiral: theta steps evenly, latitude follows sign(theta)(π/2)(1 - sqrt(1
        /// - |theta|)), and theta times k sets longitude. Math.Max keeps alpha finite when count is
        /// 1. Example count = 3: alpha = 0.5, k = 3.7, theta = -0.5, 0, 0.5; theta = 0.5 gives
        /// latitude ≈ 0.46 and longitude 1.85.
        /// </summary>
        private static Point3d[] KoganHarmony(int count)
        {
            static Point3d ToPoint(double theta, double phi)
            {
                return new Point3d(
                    Math.Cos(theta) * Math.Cos(phi),
                    Math.Sin(theta) * Math.Cos(phi),
                    Math.Sin(phi));
            }

            double alpha = 1.0 / Math.Max(1, count - 1);
            double k = 0.1 + 1.2 * count;
            var results = new Point3d[count];

            double first = -1.0 + alpha;
            double last = (1.0 - alpha) * 2.0 * alpha;

            for (int i = 0; i < count; i++)
            {
                double theta = first + i * last;
                double phi = (Math.PI / 2.0) * Math.Sign(theta) * (1.0 - Math.Sqrt(1.0 - Math.Abs(theta)));
                results[i] = ToPoint(theta * k, phi);
            }
            return results;
        }
        private static Point3d[] FibonacciHarmony(int count)
        {
            PseudoRandom.FibonacciUnitSphere(count, out var xs, out var ys, out var zs);
            var results = new Point3d[count];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = new Point3d(xs[i], ys[i], zs[i]);
            }
            return results;
        }

        /// <summary>
        /// Expects points around the unit sphere at the origin, since each result is re-normalised
        /// to length 1. Every force is computed from the old positions before any point moves, so
        /// point order does not change the outcome.
        /// </summary>
        internal static void RelaxPoints(Point3d[] points, double limitFactor)
        {
            // The neighbour radius shrinks with the square root of the count: 500 points give 1.8
            // / 22.36 ≈ 0.0805, and limitFactor 0.25 caps each step near 0.0201.
            double cellArea = 1.8 / Math.Sqrt(points.Length), limit = limitFactor * cellArea;
            var pointTree = CommonTrees.Point3Tree(points);
            var vectors = new Vector3d[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                var force = Vector3d.Zero; var locus = points[i];
                foreach (int index in pointTree.NearestItems(new Locus(locus), 8, 0.000000000001, cellArea))
                {
                    var delta = locus - points[index];
                    double dist = delta.Length;
                    // The weight falls linearly from 1 at zero distance to 0 at cellArea, so a
                    // neighbour 0.04 away with cellArea 0.08 pushes with half a unit vector.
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
                var final = new Vector3d(points[i] + vectors[i]);
                final.Unitize();
                points[i] = new Point3d(final);
            }
        }
        /// <summary>
        /// Returns at once when the list has count or fewer entries. Otherwise it queues source
        /// indices by negated neighbour distance and deletes up to Count - count of them in place.
        /// </summary>
        internal static void RemovePoints(List<Point3d> points, int count)
        {
            if (points.Count <= count) return;

            var pointTree = CommonTrees.Point3Tree(points);
            var checkList = new HashSet<int>();
            var planar = new PriorityQueueIntDouble();

            for (int i = 0; i < points.Count; i++)
            {
                // checkList holds every index already used as a source or as a neighbour, so each
                // pair is measured once and a neighbour that has been seen never becomes a source.
                if (!checkList.Add(i)) continue;
                var neighbors = pointTree.NearestItems(new Locus(points[i]), 4);
                if (!neighbors.IsNullOrEmpty())
                {
                    for (int j = 0; j < neighbors.Length; j++)
                    {
                        if (checkList.Add(neighbors[j]))
                        {
                            var distance = points[i].DistanceTo(points[neighbors[j]]);
                            planar.Enqueue(i, -distance);
                        }
                    }
                }
            }

            // Here we worry with initializing an array that should tightly fit the list to remove, because we can't
            // guarantee that the pointTree search will return exactly one result.
            var toRemove = new int[points.Count - count]; int i0 = 0; double priority = 0.0;
            for (int i = 0; i < toRemove.Length; i++)
            {
                planar.TryDequeue(out i0, out priority);
                toRemove[i] = i0;
                if (planar.Count == 0)
                {
                    Array.Resize(ref toRemove, i + 1);
                    break;
                }
            }
            // Removing from the highest index down keeps the lower indices still marked for
            // removal from shifting.
            Array.Sort(toRemove);
            for (int i = toRemove.Length - 1; i >= 0; i--) points.RemoveAt(toRemove[i]);
        }
    }
}
