/*
 * Times a CPU-heavy action run through Parallel.For under chosen limits on concurrent workers, so
 * speeds at different degrees of parallelism can be compared. Without an argument the action is
 * DefaultAction, which ignores its index and runs six workloads from Maths and RhinoCommon,
 * discarding their results. The first Measure sweeps a range of degrees and returns one timing per
 * degree. The second times a single degree, honours a cancellation token and runs its workers at
 * below-normal priority.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper.Parallel
{
    public sealed class ParallelPerformanceTracker
    {
        private static void DefaultAction(int i)
        {
            IntegerAction();
            TransformAction();
            CurveOffsetAction();
            SolidBooleanAction();
            ConvexHullAction();
            TesselationAction();
        }

        private static void IntegerAction()
        {
            // Pure arithmetic load with no geometry; the return value is dropped.
            Maths.Gamma(30000);
        }


        private static void CurveOffsetAction()
        {
            // The 13 points trace a plus-shaped outline, and the last repeats the first, so the
            // interpolated degree-3 curve ends where it starts before it is offset by 0.5.
            var points = new Point3d[13]
            {
                new Point3d(0, 2, 0),
                new Point3d(2, 2, 0),
                new Point3d(2, 0, 0),
                new Point3d(4, 0, 0),
                new Point3d(4, 2, 0),
                new Point3d(6, 2, 0),
                new Point3d(6, 4, 0),
                new Point3d(4, 4, 0),
                new Point3d(4, 6, 0),
                new Point3d(2, 6, 0),
                new Point3d(2, 4, 0),
                new Point3d(0, 4, 0),
                new Point3d(0, 2, 0)
            };

            var curve = Curve.CreateInterpolatedCurve(points, 3);
            curve.Offset(Plane.WorldXY, 0.5, 0.001, CurveOffsetCornerStyle.Sharp);
        }

        private static void SolidBooleanAction()
        {
            // A 5-unit cube with one corner at the origin and a radius-3 sphere centred there
            // overlap, so the union must compute a real intersection.
            var b1 = new Box(Plane.WorldXY, new Interval(-5, 0), new Interval(-5, 0), new Interval(-5, 0)).ToBrep();
            var b2 = new Sphere(Plane.WorldXY, 3).ToBrep();
            Brep.CreateBooleanUnion(new[] { b1, b2 }, 0.001);
        }

        private static void TransformAction()
        {
            var box = new Box(Plane.WorldXY, new Interval(-2.0, 2.0), new Interval(-2.0, 2.0), new Interval(-2.0, 2.0));
            var brep = box.ToBrep();

            var translate = Transform.Translation(0.5, 0.2, 0.1);
            var rotate = Transform.Rotation(Vector3d.XAxis, new Vector3d(5.0, 2.0, 1.0), Point3d.Origin);
            // Each of the 100 passes translates and then rotates the same brep, so the
            // transformations accumulate on it.
            for (int i = 0; i < 100; i++)
            {
                brep.Transform(translate);
                brep.Transform(rotate);
            }
        }

        private static void ConvexHullAction()
        {
            // The points come back as three coordinate arrays and are combined into Point3d values
            // by index.
            Maths.PseudoRandom.FibonacciUnitSphere(500,
                out var x, out var y, out var z);

            var points = new Point3d[x.Length];
            for (int i = 0; i < x.Length; i++)
                points[i] = new Point3d(x[i], y[i], z[i]);

            Mesh.CreateConvexHull3D(points, out _, 0.00001, 0.01);
        }

        private static void TesselationAction()
        {
            Maths.PseudoRandom.FibonacciUnitDisc(1_000,
                out var x, out var y);

            var points = new Point3d[x.Length];
            for (int i = 0; i < x.Length; i++)
                points[i] = new Point3d(x[i], y[i], 0.0);

            // All points lie at z = 0, matching the WorldXY plane passed to the tessellation.
            Mesh.CreateFromTessellation(points, null, Plane.WorldXY, false);
        }


        /// <summary>
        /// Uses DefaultAction, so each iteration runs the full set of workloads.
        /// </summary>
        public ParallelPerformanceTracker() : this(DefaultAction)
        {
        }

        public ParallelPerformanceTracker(Action<int> action)
        {
            Action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public Action<int> Action { get; }

        /// <summary>
        /// Returns one (degree, duration) pair for each degree from minDegree to maxDegree
        /// inclusive, stored at index degree - minDegree; for example, 2 to 5 gives four entries
        /// with degree 2 at index 0. The Stopwatch is reset before each run, so durations do not
        /// accumulate. Unlike the other overload, workers keep their normal priority and there is
        /// no cancellation.
        /// </summary>
        public (int degree, TimeSpan duration)[] Measure(int iterations, int minDegree, int maxDegree)
        {
            var results = new (int degree, TimeSpan duration)[maxDegree - minDegree + 1];
            var options = new ParallelOptions();

            var w = new Stopwatch();
            for (var degree = minDegree; degree <= maxDegree; degree++)
            {
                options.MaxDegreeOfParallelism = degree;

                w.Reset();
                w.Start();

                System.Threading.Tasks.Parallel.For(0, iterations, options, i => Action(i));

                w.Stop();
                results[degree - minDegree] = (degree, w.Elapsed);
            }

            return results;
        }

        /// <summary>
        /// If the token is cancelled, Parallel.For stops starting iterations and throws
        /// OperationCanceledException, so no duration is returned.
        /// </summary>
        public TimeSpan Measure(int iterations, int degree, CancellationToken token)
        {
            var options = new ParallelOptions
            {
                MaxDegreeOfParallelism = degree,
                CancellationToken = token
            };

            Stopwatch w = new Stopwatch();
            w.Start();

            RunProcess(options, iterations);

            w.Stop();
            return w.Elapsed;
        }

        private void RunProcess(ParallelOptions options, int iterations)
        {
            System.Threading.Tasks.Parallel.For(0, iterations, options, i =>
            {
                // Lowers each worker thread's priority before its iteration runs.
                Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                Action(i);
            });
        }
    }
}
