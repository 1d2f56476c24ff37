using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Threading;

namespace IntersectComponents.Physical
{
    /// <summary>
    /// A scalar field that computes an isovist metric at every query point by casting
    /// evenly spaced rays in a fan across the sampling plane.
    /// </summary>
    [IoId("00000000-7e4b-4c98-a2d1-3f60b9a4c5e7")]
    public sealed class IsovistAreaField : ScalarField
    {
        private readonly Plane _plane;
        private readonly int _count;
        private readonly double _radius;
        private readonly double _tolerance;
        private readonly IsovistFieldMetric _metric;
        private readonly double _transition;
        private readonly IsovistObstacles _cast;
        private readonly Vector3d[] _directions;

        /// <inheritdoc cref="IsovistAreaField(IsovistObstacles, Plane, int, double, double, IsovistFieldMetric, double)"/>
        public IsovistAreaField(
          ITwig obstacles,
          Plane plane,
          int count,
          double radius,
          double tolerance,
          IsovistFieldMetric metric,
          double transition)
          : this(new IsovistObstacles(obstacles, RayCastMode.Fast), plane, count, radius, tolerance, metric, transition) { }

        internal IsovistAreaField(
          IsovistObstacles cast,
          Plane plane,
          int count,
          double radius,
          double tolerance,
          IsovistFieldMetric metric,
          double transition)
        {
            _cast = cast;
            _plane = plane;
            _count = count;
            _radius = radius;
            _tolerance = tolerance;
            _metric = metric;
            _transition = transition;
            // The directions are derived from the plane and count rather than stored, so they are
            // rebuilt identically after reading.
            _directions = FanDirections(plane, count);
        }

        /// <summary>
        /// Constructor used while reading the component from IO.
        /// </summary>
        /// <param name="reader">Reader to restore the object from.</param>
        public IsovistAreaField(IReader reader)
        {
            _cast = reader.Storable<IsovistObstacles>("Cast");
            _plane = reader.Plane("Plane");
            _count = reader.Integer32("Count");
            _radius = reader.Number64("Radius");
            _tolerance = reader.Number64("Tolerance");
            _metric = (IsovistFieldMetric)reader.Integer32("Metric");
            _transition = reader.Number64("Transition");
            // Rebuilt here because Store writes only the plane and count, not the directions.
            _directions = FanDirections(_plane, _count);
        }

        /// <summary>
        /// Writes this object to the provided writer.
        /// </summary>
        /// <param name="writer">Writer that can be used to store the state of this object.</param>
        public override void Store(IWriter writer)
        {
            writer.Storable("Cast", _cast);
            writer.Plane("Plane", _plane);
            writer.Integer32("Count", _count);
            writer.Number64("Radius", _radius);
            writer.Number64("Tolerance", _tolerance);
            writer.Integer32("Metric", (int)_metric);
            writer.Number64("Transition", _transition);
        }

        /// <summary>
        /// Get a descriptive name for this Member. This can be gibberish.
        /// </summary>
        public override string Name => "Isovist";

        /// <summary>
        /// Cast the isovist around <paramref name="origin"/> and reduce the hit distances to
        /// the configured metric. Extent metrics apply the optional transition to each ray's
        /// visible distance and report the result as a normalised share or weighted area.
        /// Hit-based metrics (HitCount, HitFraction, HitAngle, AverageDistance) ignore the
        /// transition and operate on the unmodified ray lengths.
        /// </summary>
        public override double ScalarAt(Point3d origin)
        {
            // With no rays, every metric would divide by zero, so zero is returned instead.
            if (_count < 1)
                return 0.0;

            // Field evaluation cannot be cancelled. Each query point casts all rays.
            _cast.Sample(
              _directions,
              origin,
              _radius,
              _tolerance,
              CancellationToken.None,
              out _,
              out double[] distances,
              out _);

            // A ray counts as a hit only when its distance is below the radius. A ray that reaches
            // the horizon reports the full radius.
            switch (_metric)
            {
                case IsovistFieldMetric.HitCount:
                    return CountHits(distances);
                case IsovistFieldMetric.HitFraction:
                    return (double)CountHits(distances) / _count;
                case IsovistFieldMetric.HitAngle:
                    // Each ray covers 360 / count degrees. For example, 90 hits out of 360 rays
                    // give 90 degrees.
                    return CountHits(distances) * 360.0 / _count;
                case IsovistFieldMetric.AverageDistance:
                    return AverageHitDistance(distances);
                case IsovistFieldMetric.Exposure:
                    return Isovist.ExposureValue(distances, _transition, _radius);
                case IsovistFieldMetric.Drift:
                    return Isovist.DriftMagnitude(distances, _directions, _radius);
                case IsovistFieldMetric.Anisotropy:
                    return Isovist.Anisotropy2D(distances, _directions, _plane);
            }

            // Any metric not handled above is treated as an extent metric.
            return ExtentAt(distances);
        }

        private double ExtentAt(double[] distances)
        {
            if (!Isovist.TryResolveExtentMetric(_metric, out var weight, out bool normalise))
                return 0.0;

            double stepAngle = 2.0 * Math.PI / _count;
            // The normaliser is the value of a single ray at full radius, so a normalised ray
            // contributes its share of that maximum.
            double normaliser = normalise
              ? Isovist.Radial2D(_radius, weight, _transition, _radius)
              : 1.0;

            double total = 0.0;
            for (int i = 0; i < distances.Length; i++)
            {
                // Rays that reach the horizon contribute their value at the full radius.
                double distance = Math.Min(distances[i], _radius);
                double radial = Isovist.Radial2D(distance, weight, _transition, _radius);
                total += normalise ? radial / normaliser : stepAngle * radial;
            }

            // Dividing by count rather than by the number of hits averages over all rays, with
            // open rays counting at the full radius.
            if (normalise)
                total /= _count;

            return total;
        }

        private int CountHits(double[] distances)
        {
            int count = 0;
            for (int i = 0; i < distances.Length; i++)
            {
                if (distances[i] < _radius)
                    count++;
            }
            return count;
        }

        private double AverageHitDistance(double[] distances)
        {
            int hits = 0;
            double sum = 0.0;
            for (int i = 0; i < distances.Length; i++)
            {
                if (distances[i] < _radius)
                {
                    hits++;
                    sum += distances[i];
                }
            }
            return hits > 0 ? sum / hits : 0.0;
        }

        private static Vector3d[] FanDirections(Plane plane, int count)
        {
            var dirs = new Vector3d[count];
            for (int i = 0; i < count; i++)
            {
                // The fan is evenly spaced from the X axis and lies in the plane, with no Z
                // component. Count 4 gives 0, 90, 180 and 270 degrees.
                double theta = 2.0 * Math.PI * i / count;
                dirs[i] = (Math.Cos(theta) * plane.XAxis) + (Math.Sin(theta) * plane.YAxis);
            }
            return dirs;
        }
    }
}
