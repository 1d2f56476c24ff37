/*
 * Fits a plane through a twig of points, places its origin by a chosen method, and reports the
 * largest distance of any point from the plane. Process drops nulls, calls RhinoCommon's plane
 * fit, then asks a PointCloudCenters method chosen by the FitPlaneOrigin input for a centre and
 * projects it onto the fitted plane. Several estimators build on others: SpanningSphere falls back
 * to ArithmeticMean, GeometricMedian and HuberCentroid start from it, and LeastSquareRoot starts
 * from GeometricMedian.
 */
using System;
using System.Linq;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Field = Grasshopper2.Types.Fields.Field;

namespace VectorComponents.Planes
{
  /// <summary>
  /// Choices for the origin input; Process maps each member to one PointCloudCenters method.
  /// </summary>
  public enum FitPlaneOrigin
  {
    ArithmeticMean,
    BoundingBoxCentre,
    SpanningSphereCentre,
    GeometricMedian,
    CoordinateMedian,
    HuberCentre,
    LeastSquareRoot
  }

  [IoId("00000000-d468-4bd8-b335-21a640bdd819"), Author("ObleDor")]
  public sealed class PlaneNPoints : Component
  {
    public PlaneNPoints() : base(new Nomen("Plane N Points", 
          "Create a best fit plane through a cloud of points.", "Vector", "Plane",
          1, Rank.Normal))
    { }
    public PlaneNPoints(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default input is built deterministically: u and v come from this call and the Random
      // is seeded with 1, so the default points are the same every time.
      PseudoRandom.VanDerCorputUnitSquare(20, out var u, out var v);
      var random = new Random(1);
      var samples = new Point3d[u.Length];
      var basePlane = new Plane(Point3d.Origin, new Vector3d(3, 2, 1));
      for (int i = 0; i < u.Length; i++)
      {
        // 4*u-2 and 4*v-2 map 0 to -2 and 1 to 2 along the base plane's axes. The third argument
        // offsets the point along the plane normal by a value drawn with bounds -0.2 and 0.2.
        var sample = basePlane.PointAt(4 * u[i] - 2, 4 * v[i] - 2, random.NextDouble(-0.2, 0.2));
        sample.X = Math.Round(sample.X, 2);
        sample.Y = Math.Round(sample.Y, 2);
        sample.Z = Math.Round(sample.Z, 2);
        samples[i] = sample;
      }

      inputs.AddPoint("Points", "Pt", "Points to fit.", Access.Twig)
        .Set(samples);

      inputs.AddEnum<FitPlaneOrigin>("Origin", "Om", "Method for placing plane origin.", FitPlaneOrigin.ArithmeticMean);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Plane", "Pl", "Best fit plane through all points.");
      outputs.AddNumber("Deviation", "Dv", "Maximum deviation between best fit plane and furthest point.");
    }
    
    protected override void Process(IDataAccess access)
    {
      Twig<Point3d> pts;
      access.GetTwig(0, out pts);

      FitPlaneOrigin planeOrigin;
      access.GetItem(1, out planeOrigin);

      // Null entries are dropped first, so the fit and the centre methods see only real points.
      var points = pts.NonNullItems.ToArray();
      if (points.Length == 0)
      {
        access.AddError("Insufficient Points", "At least one point is required for plane fitting.");
        return;
      }

      Plane plane;
      var result = Plane.FitPlaneToPoints(points, out plane);

      if (result == PlaneFitResult.Failure)
      {
        access.AddError("Invalid Fit", "No plane could be fitted to the points.");
        return;
      }
      // An inaccurate fit is reported as a warning, but the method returns here, so neither output
      // is set.
      if (result == PlaneFitResult.Inaccurate)
      {
        access.AddWarning("Inconclusive Fit", "The plane fit was inconclusive.");
        return;
      }

      // Planar centers
      var center = plane.Origin;
      // center starts as the fitted origin, so an enum value with no case leaves that origin in
      // place.
      switch (planeOrigin)
      {
        case FitPlaneOrigin.ArithmeticMean:
          center = PointCloudCenters.ArithmeticMean(points);
          break;
        case FitPlaneOrigin.BoundingBoxCentre:
          center = PointCloudCenters.BoundingBox(points);
          break;
        case FitPlaneOrigin.SpanningSphereCentre:
          center = PointCloudCenters.SpanningSphere(points);
          break;
        case FitPlaneOrigin.CoordinateMedian:
          center = PointCloudCenters.CoordinateMedian(points);
          break;
        case FitPlaneOrigin.GeometricMedian:
          center = PointCloudCenters.GeometricMedian(points);
          break;
        case FitPlaneOrigin.HuberCentre:
          center = PointCloudCenters.HuberCentroid(points);
          break;
        case FitPlaneOrigin.LeastSquareRoot:
          center = PointCloudCenters.LeastSquareRoot(points);
          break;
      }
      if (center.IsValid)
      {
        // The centre is projected onto the fitted plane so the origin lies in it; the fit's
        // orientation is unchanged.
        plane.Origin = plane.ClosestPoint(center);
      }
      else
      {
        access.AddWarning("Invalid Centre", "The centre computation did not yield valid results and will be omitted.");
      }

      var maxDeviation = 0.0;
      foreach(var p in points)
      {
        // DistanceTo is signed, so the absolute value is taken: points at +0.1 and -0.3 give a
        // deviation of 0.3.
        maxDeviation = Math.Max(maxDeviation, Math.Abs(plane.DistanceTo(p)));
      }

      access.SetItem(0, plane);
      access.SetItem(1, maxDeviation);
    }
  }

  /// <summary>
  /// Centre estimators for a point array. Each public method throws ArgumentNullException for an
  /// array that ArrayEx.IsNullOrEmpty flags, even one that is only empty.
  /// </summary>
  public static class PointCloudCenters
  {

    /// <summary>
    /// Computes the center point of the bounding box around a point cloud
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    public static Point3d BoundingBox (Point3d[] points)
    {
      if (ArrayEx.IsNullOrEmpty(points))
        throw new ArgumentNullException(nameof(points));

      var bbox = new BoundingBox(points);
      return bbox.Center;
    }

    /// <summary>
    /// Computes the center of the smallest sphere enclosing a point cloud
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    public static Point3d SpanningSphere (Point3d[] points)
    {
      if (ArrayEx.IsNullOrEmpty(points))
        throw new ArgumentNullException(nameof(points));

      // One or two points are enclosed by the sphere centred at their mean (the point itself or
      // the midpoint), so the sphere solver is skipped.
      if (points.Length < 3)
        return ArithmeticMean(points);

      var smallestSphere = Grasshopper2.Maths.Boundary.SpanningSphere.Compute(points, true);
      return smallestSphere.Center;
    }

    /// <summary>
    /// Computes the center as the arithmetic mean of the point coordinates
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    public static Point3d ArithmeticMean (Point3d[] points)
    {
      if (ArrayEx.IsNullOrEmpty(points))
        throw new ArgumentNullException(nameof(points));

      var x = 0.0;
      var y = 0.0;
      var z = 0.0;
      foreach (var p in points)
      {
        x += p.X;
        y += p.Y;
        z += p.Z;
      }

      var count = points.Length;
      return new Point3d(x / count, y / count, z / count);
    }


    /// <summary>
    /// Computes the geometric median of a point cloud
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    public static Point3d GeometricMedian (Point3d[] points)
    {
      if (ArrayEx.IsNullOrEmpty(points))
        throw new ArgumentNullException(nameof(points));

      if (points.Length == 1)
        return points[0];

      // Weiszfeld iteration: each pass replaces the estimate with an average of the points
      // weighted by 1/distance. For 0, 0 and 10 on a line, the mean 3.33 moves to 2 after one
      // pass, heading toward 0.
      var median = ArithmeticMean(points);
      for (int iterations = 0; iterations < 1000; iterations++)
      {
        var weight = 0.0;
        var inverseDistance = Vector3d.Zero;

        foreach (var p in points)
        {
          var d = median.DistanceTo(p);
          // Points within 1e-8 of the estimate are skipped to avoid dividing by zero.
          if (d > 1e-8)
          {
            var w = 1 / d;
            inverseDistance += w * (p - Point3d.Origin);
            weight += w;
          }
        }

        // Zero total weight means every point lies at the estimate, which is then already the
        // answer.
        if (weight == 0) break;

        var newMedian = Point3d.Origin + inverseDistance / weight;
        if (median.DistanceTo(newMedian) < 1e-8) break;
        median = newMedian;
      }

      return median;
    }

    /// <summary>
    /// Computes the least square root (i.e. least sum of square roots of Euclidean norms)
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    public static Point3d LeastSquareRoot (Point3d[] points)
    {
      if (ArrayEx.IsNullOrEmpty(points))
        throw new ArgumentNullException(nameof(points));

      if (points.Length == 1)
        return points[0];

      // Gradient descent on the sum of square roots of distances, started from the geometric
      // median, with a base step of 1% of the bounding box diagonal.
      var median = GeometricMedian(points);
      var boundingBox = new BoundingBox(points);
      var learningRate = 0.01 * boundingBox.Diagonal.Length;
      for (int iterations = 0; iterations < 1000; iterations++)
      {
        var gradExp = Vector3d.Zero;
        foreach (var p in points)
        {
          var difference = median - p;
          // Flooring the distance at 1e-10 keeps a point at the estimate from dividing by zero.
          // Each term is the gradient of sqrt(distance), difference / (2·distance^1.5).
          var distance = Math.Max(difference.Length, 1e-10);
          gradExp += difference / (2 * distance * Math.Sqrt(distance));
        }

        // The step decays by exp(-0.01·iteration), so at iteration 100 it is about 37% of the
        // first step. The loop stops once a step is shorter than 1e-8, without applying it.
        var gradient = -(learningRate * Math.Exp(-0.01 * iterations)) * gradExp / points.Length;
        var newMedian = median + gradient;
        if (gradient.Length < 1e-8) break;
        median = newMedian;
      }

      return median;
    }

    /// <summary>
    /// Computes the Huber centroid of the point cloud.
    /// </summary>
    /// <param name="points"></param>
    /// <param name="threshold">Relative scaling threshold that identifying outliers as median absolute deviations</param>
    /// <returns></returns>
    public static Point3d HuberCentroid(Point3d[] points, double threshold = 1.5)
    {
      if (ArrayEx.IsNullOrEmpty(points))
        throw new ArgumentNullException(nameof(points));

      var current = ArithmeticMean(points);
      for (int iteration = 0; iteration < 100; iteration++)
      {
        var distances = points
          .Select(p => current.DistanceTo(p))
          .OrderBy(d => d)
          .ToArray();

        // The scale is the sorted distance at index n/2 (the upper middle for an even count) times
        // 1.4826. It is floored at 1e-10 so that coincident points do not cause a division by
        // zero.
        var mad = Math.Max(distances[distances.Length / 2] * 1.4826, 1e-10);
        var weight = 0.0;
        var inverseDistance = Vector3d.Zero;
        foreach (var p in points)
        {
          var diff = current.DistanceTo(p) / mad;
          // Points within threshold scale units get weight 1 and farther ones are damped:
          // threshold 1.5 and a scaled distance of 3 give weight 0.5. With a positive threshold
          // every weight is positive, so the division below is defined.
          var w = diff <= threshold ? 1.0 : threshold / diff;
          inverseDistance += w * (p - Point3d.Origin);
          weight += w;
        }

        var newCenter = Point3d.Origin + inverseDistance / weight;
        if (current.DistanceTo(newCenter) < 1e-8) break;
        current = newCenter;
      }

      return current;
    }

    /// <summary>
    /// Computes the coordinate median of the point cloud, using the arithmetic mean
    /// for cases where there are an even number of points.
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    public static Point3d CoordinateMedian(Point3d[] points)
    {
      if (ArrayEx.IsNullOrEmpty(points))
        throw new ArgumentNullException(nameof(points));

      // Each coordinate is sorted on its own, so the result need not be one of the input points.
      double[] xVals = points.Select(p => p.X).OrderBy(x => x).ToArray();
      double[] yVals = points.Select(p => p.Y).OrderBy(y => y).ToArray();
      double[] zVals = points.Select(p => p.Z).OrderBy(z => z).ToArray();

      return new Point3d(GetMedian(xVals), GetMedian(yVals), GetMedian(zVals));
    }

    /// <summary>
    /// Expects a non-empty sorted array: [1,3,4] gives 3, and [1,3,4,8] averages 3 and 4 to give
    /// 3.5.
    /// </summary>
    private static double GetMedian(double[] sortedArray)
    {
      int size = sortedArray.Length;
      if (size % 2 == 0)
        return (sortedArray[(size / 2) - 1] + sortedArray[size / 2]) / 2;
      return sortedArray[size / 2];
    }
  }
}
