/*
 * Times a per-index action run through ParallelBudget.For at one or more degrees of parallelism.
 * The default action ignores its index and runs a fixed mix of arithmetic and Rhino geometry
 * workloads whose results are discarded. The two Measure overloads time either a sweep of degrees
 * or a single degree.
 */
using Rhino.Geometry;

using System;
using System.Diagnostics;
using System.Threading;

namespace Grasshopper2.Parallel
{
  public sealed class ParallelPerformanceTracker
  {
    /// <summary>
    /// Every iteration repeats the same six workloads, so the total work grows linearly with the
    /// iteration count.
    /// </summary>
    static void DefaultAction(int i)
    {
      IntegerAction();
      TransformAction();
      CurveOffsetAction();
      SolidBooleanAction();
      ConvexHullAction();
      TesselationAction();
    }

    static void IntegerAction()
    {
      var g = Maths.Gamma(30000);
    }
    static void CurveOffsetAction()
    {
      var crv = Curve.CreateInterpolatedCurve(new[]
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
        new Point3d(0, 2, 0),
      }, 3);
      var off = crv.Offset(Plane.WorldXY, 0.5, 0.001, CurveOffsetCornerStyle.Sharp);
    }
    static void SolidBooleanAction()
    {
      Brep a = new Box(Plane.WorldXY, new Interval(-5, 0.0), new Interval(-5.0, 0), new Interval(-5, 0)).ToBrep();
      Brep b = new Sphere(Plane.WorldXY, 3.0).ToBrep();
      var res = Brep.CreateBooleanUnion(new[] { a, b }, 1e-3);
    }
    /// <summary>
    /// Applies 100 translate-and-rotate pairs to a 4×4×4 box; the rotation turns the X axis toward
    /// (5, 2, 1) about the origin.
    /// </summary>
    static void TransformAction()
    {
      Brep box = new Box(Plane.WorldXY, new Interval(-2, 2), new Interval(-2, 2), new Interval(-2, 2)).ToBrep();

      Transform xform1 = Transform.Translation(0.5, 0.2, 0.1);
      Transform xform2 = Transform.Rotation(Vector3d.XAxis, new Vector3d(5, 2, 1), Point3d.Origin);

      for (int i = 0; i < 100; i++)
      {
        box.Transform(xform1);
        box.Transform(xform2);
      }
    }
    static void ConvexHullAction()
    {
      // Builds 500 points on the unit sphere from three coordinate arrays and then hulls them.
      Maths.PseudoRandom.FibonacciUnitSphere(500, out var a, out var b, out var c);

      Point3d[] pinned = new Point3d[a.Length];

      for (int i = 0; i < a.Length; i++)
        pinned[i] = new Point3d(a[i], b[i], c[i]);

      Mesh.CreateConvexHull3D(pinned, out _, 1e-5, 1e-2);
    }
    static void TesselationAction()
    {
      // Builds 1000 points in the unit disc, flat at z = 0, and tessellates them in the world XY
      // plane.
      Maths.PseudoRandom.FibonacciUnitDisc(1000, out var a, out var b);

      Point3d[] pinned = new Point3d[a.Length];

      for (int i = 0; i < a.Length; i++)
        pinned[i] = new Point3d(a[i], b[i], 0);

      Mesh.CreateFromTessellation(pinned, null, Plane.WorldXY, false);
    }

    public ParallelPerformanceTracker()
      : this(DefaultAction) { }
    public ParallelPerformanceTracker(Action<int> action)
    {
      Action = action ?? throw new ArgumentNullException(nameof(action));
    }

    public Action<int> Action { get; }

    /// <summary>
    /// Returns one entry per degree from minDegree to maxDegree inclusive, each run passing d as
    /// both the thread and budget argument. Example: min 2 and max 4 give three entries, (2, t2),
    /// (3, t3) and (4, t4).
    /// </summary>
    public (int Degree, TimeSpan Time)[] Measure(int iterations, int minDegree, int maxDegree)
    {
      var result = new (int, TimeSpan)[maxDegree - minDegree + 1];

      Stopwatch swatch = new Stopwatch();
      for (int d = minDegree; d <= maxDegree; d++)
      {
        // Reset before Start so that each degree's time excludes the earlier runs.
        swatch.Reset();
        swatch.Start();
        ParallelBudget.For(0, iterations, d, d, CancellationToken.None, Action);
        swatch.Stop();

        result[d - minDegree] = (d, swatch.Elapsed);
      }

      return result;
    }
    public TimeSpan Measure(int iterations, int degree, CancellationToken token)
    {
      Stopwatch swatch = new Stopwatch();
      swatch.Start();
      ParallelBudget.For(0, iterations, degree, degree, token, Action);
      swatch.Stop();

      return swatch.Elapsed;
    }
  }
}
