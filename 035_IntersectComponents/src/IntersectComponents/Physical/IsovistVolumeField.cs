/*
 * Defines a storable scalar field whose value at any point is a statistic of what can be seen from
 * there. A fixed set of directions over the chosen domain around the plane is cast into the
 * obstacles, and the chosen metric reduces the distance for each direction to one number. The
 * direction set and the solid angle it covers are derived at construction from plane, count and
 * domain, and recomputed on load instead of being stored. ScalarAt does the casting; the private
 * helpers only reduce the distance array.
 */
using System;
using System.Threading;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using IntersectComponents.Physical;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using GrasshopperIO;

namespace IntersectComponents.Physical;

[IoId("00000000-6a3e-4d27-b1f4-9c80e5a7d3b2")]
public sealed class IsovistVolumeField : ScalarField
{
	readonly Plane _plane;
	readonly int _count;
	readonly double _radius;
	readonly double _tolerance;
	readonly IsovistDomain _domain;
	readonly IsovistFieldMetric _metric;
	readonly double _transition;
	readonly IsovistObstacles _cast;
	readonly Vector3d[] _directions;
	readonly double _solidAngle;

	public IsovistVolumeField(
		ITwig obstacles,
		Plane plane,
		int count,
		double radius,
		double tolerance,
		IsovistDomain domain,
		IsovistFieldMetric metric,
		double transition)
		: this(new IsovistObstacles(obstacles, RayCastMode.Fast), plane, count, radius, tolerance, domain, metric, transition)
	{
	}

	internal IsovistVolumeField(
		IsovistObstacles cast,
		Plane plane,
		int count,
		double radius,
		double tolerance,
		IsovistDomain domain,
		IsovistFieldMetric metric,
		double transition)
	{
		_cast = cast;
		_plane = plane;
		_count = count;
		_radius = radius;
		_tolerance = tolerance;
		_domain = domain;
		_metric = metric;
		_transition = transition;
		_directions = Isovist3D.FibonacciDirections(plane, count, domain);
		// The sphere covers 4π steradians and any other domain is taken as 2π; the value sets the
		// cell size in ExtentAt and scales HitAngle.
		_solidAngle = domain == IsovistDomain.Sphere ? 4 * Math.PI : 2 * Math.PI;
	}

	public IsovistVolumeField(IReader reader)
	{
		_cast = reader.Storable<IsovistObstacles>("Cast");
		_plane = reader.Plane("Plane");
		_count = reader.Integer32("Count");
		_radius = reader.Number64("Radius");
		_tolerance = reader.Number64("Tolerance");
		_domain = (IsovistDomain)reader.Integer32("Domain");
		_metric = (IsovistFieldMetric)reader.Integer32("Metric");
		_transition = reader.Number64("Transition");
		// Directions are not stored, so they are rebuilt here from the loaded plane, count and
		// domain; Store must keep writing those fields under the same keys.
		_directions = Isovist3D.FibonacciDirections(_plane, _count, _domain);
		_solidAngle = _domain == IsovistDomain.Sphere ? 4 * Math.PI : 2 * Math.PI;
	}

	public override void Store(IWriter writer)
	{
		writer.Storable("Cast", _cast);
		writer.Plane("Plane", _plane);
		writer.Integer32("Count", _count);
		writer.Number64("Radius", _radius);
		writer.Number64("Tolerance", _tolerance);
		writer.Integer32("Domain", (int)_domain);
		writer.Integer32("Metric", (int)_metric);
		writer.Number64("Transition", _transition);
	}

	public override string Name => "Isovist";

	public override double ScalarAt(Point3d origin)
	{
		// With no directions there is nothing to sample, and the fraction metrics would divide by
		// zero.
		if (_count < 1)
		{
			return 0;
		}

		// Nothing can cancel this call, and only the distances are kept; hit points and obstacle
		// indices are discarded.
		_cast.Sample(
			_directions,
			origin,
			_radius,
			_tolerance,
			CancellationToken.None,
			out _,
			out var d,
			out _);

		switch (_metric)
		{
			case IsovistFieldMetric.HitCount:
				return CountHits(d);
			case IsovistFieldMetric.HitFraction:
				// Example: 30 hits out of 120 directions gives 0.25.
				return CountHits(d) / (double)_count;
			case IsovistFieldMetric.HitAngle:
				{
					// The hit fraction scaled by the covered solid angle and a fixed constant.
					return _solidAngle * 3282.8063500117437 *
						CountHits(d) / _count;
				}
			case IsovistFieldMetric.AverageDistance:
				return AverageHitDistance(d);
			case IsovistFieldMetric.Exposure:
				return Isovist.ExposureValue(d, _transition, _radius);
			case IsovistFieldMetric.Drift:
				return Isovist.DriftMagnitude(d, _directions, _radius);
			case IsovistFieldMetric.Anisotropy:
				return Isovist.Anisotropy3D(d, _directions);
			default:
				// Any metric not listed above is handled as an extent metric.
				return ExtentAt(d);
		}
	}

	double ExtentAt(double[] distances)
	{
		// Metrics that do not resolve to a weight give 0.
		if (!Isovist.TryResolveExtentMetric(_metric, out var weight, out bool normalized))
		{
			return 0;
		}

		// Each direction stands for an equal share of the covered solid angle; for a sphere with
		// 100 directions that is 4π / 100 ≈ 0.126.
		double cell = _solidAngle / _count;
		// In normalized mode each term is divided by the radial value at the full radius, so an
		// open direction adds exactly 1 and the average after the loop is 1 when nothing is hit.
		double cap = normalized
			? Isovist.Radial3D(_radius, weight, _transition, _radius)
			: 1;
		double value = 0;
		for (int i = 0; i < distances.Length; i++)
		{
			// A distance at or beyond the radius means the ray reached the horizon without a hit,
			// and it contributes its value at the full radius.
			double r = Isovist.Radial3D(Math.Min(distances[i], _radius), weight, _transition, _radius);
			value += normalized ? r / cap : cell * r;
		}
		if (normalized)
		{
			// Divides by the direction count, not by the array length.
			value /= _count;
		}
		return value;
	}

	int CountHits(double[] distances)
	{
		int hits = 0;
		for (int i = 0; i < distances.Length; i++)
		{
			// A distance equal to the radius counts as a miss, matching the horizon case in
			// ExtentAt.
			if (distances[i] < _radius)
			{
				hits++;
			}
		}

		return hits;
	}

	double AverageHitDistance(double[] distances)
	{
		int hits = 0;
		double sum = 0;
		for (int i = 0; i < distances.Length; i++)
		{
			if (distances[i] < _radius)
			{
				hits++;
				sum += distances[i];
			}
		}
		// Returns 0 rather than NaN when no ray hits.
		return hits > 0 ? sum / hits : 0;
	}
}
