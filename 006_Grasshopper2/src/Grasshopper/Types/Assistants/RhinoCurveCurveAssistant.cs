using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Maths;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;

namespace Grasshopper.Types.Assistants
{
	public sealed class RhinoCurveCurveAssistant : CurveAssistant<Rhino.Geometry.Curve>
	{
		#region converters

		public override Rhino.Geometry.Curve ConvertToRhinoCurve(Rhino.Geometry.Curve instance)
		{
			return instance;
		}

		public override NurbsCurve ConvertToNurbsCurve(Rhino.Geometry.Curve instance)
		{
			return instance.ToNurbsCurve();
		}

		public override Polyline ConvertToPolyline(Rhino.Geometry.Curve instance, double deviation, double angle)
		{
			return instance.ToPolyline(deviation, angle, 0, double.PositiveInfinity).ToPolyline(); // yes this is ridiculous, and is an artifact of the poly/polyline/polycurve/polysurface terrible design.
		}

		public override object[] Explode(Rhino.Geometry.Curve instance)
		{
			return instance.DuplicateSegments().Convert(s => (object)s);
		}

		public override object[] ExplodeRecursive(Rhino.Geometry.Curve instance)
		{
			List<Rhino.Geometry.Curve> segments = new List<Rhino.Geometry.Curve>(instance.DuplicateSegments());

			// explodes iteratively, so highest indices first so we can use ascending indices
			// (so that lower indices stay valid)
			for (int i = segments.Count - 1; i >= 0; i--)
			{
				// Works from the last segment down, so replacing a segment with its subsegments
				// never shifts the indices still to be visited.
				ExplodeRecursive(segments, i);
			}

			return segments.ToArray().Convert(s => (object)s);
		}

		private static void ExplodeRecursive(List<Rhino.Geometry.Curve> segments, int index)
		{
			Rhino.Geometry.Curve[] subsegments = segments[index].DuplicateSegments();
			// A segment that yields one piece or none is atomic and stops the recursion.
			if (subsegments.Length <= 1)
				return;

			// replace non-atomic segment with subsegments
			segments.RemoveAt(index);
			segments.InsertRange(index, subsegments);

			// explodes iteratively, so highest indices first so we can use ascending indices
			// (so that lower indices stay valid)
			for (int i = index + subsegments.Length - 1; i >= index; i--)
			{
				ExplodeRecursive(segments, i);
			}
		}

		#endregion

		#region adjustment

		public override object Extend(Rhino.Geometry.Curve instance, CurveExtension start, CurveExtension end)
		{
			// Closed curves are returned unchanged; only open ends are extended or trimmed.
			if (instance.IsClosed)
				return instance;

			// Positive lengths extend and negative lengths trim by their magnitude; zero leaves
			// that end untouched. Extension runs before trimming.
			if (start.Length > 0) instance = instance.Extend(CurveEnd.Start, start.Length, start.Style);
			if (end.Length > 0) instance = instance.Extend(CurveEnd.End, end.Length, end.Style);

			if (start.Length < 0)
				instance = instance.Trim(CurveEnd.Start, -start.Length);
			if (end.Length < 0)
				instance = instance.Trim(CurveEnd.End, -end.Length);

			return instance;
		}
		#endregion

		#region evaluation

		public override void GetEndPoints(Rhino.Geometry.Curve instance, out Point3d start, out Point3d end)
		{
			start = instance.PointAtStart;
			end = instance.PointAtEnd;
		}

		public override void GetEndTangents(Rhino.Geometry.Curve instance, out Vector3d start, out Vector3d end)
		{
			start = instance.TangentAtStart;
			end = instance.TangentAtEnd;
		}

		public override Point3d EvaluatePosition(Rhino.Geometry.Curve instance, double parameter)
		{
			return instance.PointAt(parameter);
		}

		public override Vector3d EvaluateTangent(Rhino.Geometry.Curve instance, double parameter, CurveEvaluationSide side)
		{
			// Below and Above nudge the parameter to the adjacent representable double so a kink
			// is evaluated on the requested side.
			if (side == CurveEvaluationSide.Below)
				parameter = parameter.Prev();
			else if (side == CurveEvaluationSide.Above)
				parameter = parameter.Next();

			return instance.TangentAt(parameter);
		}

		public override Vector3d EvaluateCurvature(Rhino.Geometry.Curve instance, double parameter, CurveEvaluationSide side)
		{
			if (side == CurveEvaluationSide.Below)
				parameter = parameter.Prev();
			else if (side == CurveEvaluationSide.Above)
				parameter = parameter.Next();

			return instance.CurvatureAt(parameter);
		}

		public override Vector3d[] EvaluateDerivatives(Rhino.Geometry.Curve instance, double parameter, CurveEvaluationSide side, int count)
		{
			return instance.DerivativeAt(parameter, count, side);
		}

		public override Plane EvaluatePerpendicular(Rhino.Geometry.Curve instance, double parameter, CurveEvaluationSide side)
		{
			if (side == CurveEvaluationSide.Below)
				parameter = parameter.Prev();
			else if (side == CurveEvaluationSide.Above)
				parameter = parameter.Next();

			if (instance.PerpendicularFrameAt(parameter, out Plane plane))
				return plane;

			// When no perpendicular frame can be built, a plane through the point with the tangent
			// as its normal is used instead.
			Point3d p = instance.PointAt(parameter);
			Vector3d t = instance.TangentAt(parameter);
			return new Plane(p, t);
		}

		public override bool ParameterToLength(Rhino.Geometry.Curve instance, double parameter, out double length)
		{
			// Length is measured from the domain start up to the parameter; a NaN result is
			// reported as failure.
			length = instance.GetLength(new Interval(instance.Domain.T0, parameter));
			return !double.IsNaN(length);
		}

		public override bool LengthToParameter(Rhino.Geometry.Curve instance, double length, out double parameter)
		{
			return instance.LengthParameter(length, out parameter);
		}
		#endregion

		#region segmentation

		public override double[] DivideByCount(Rhino.Geometry.Curve instance, int count)
		{
			double[] ts = instance.DivideByCount(count, true);
			// On closed curves the last division parameter may coincide with the start point; if so it
			// is dropped.
			if (instance.IsClosed && ts.Length > 1 && Math.Abs(instance.Domain.T1 - ts[ts.Length - 1]) < 1e-12)
				ts = ts.RemoveAt(ts.Length - 1);
			return ts;
		}

		public override double[] DivideByLength(Rhino.Geometry.Curve instance, double length)
		{
			return instance.DivideByLength(length, true);
		}

		public override double[] DivideByDistance(Rhino.Geometry.Curve instance, double distance)
		{
			// Walks along the curve by intersecting it with a sphere of the given radius centred
			// on the last point and taking the nearest forward hit.
			double t = instance.Domain.T0;
			List<double> ts = new List<double> { t };

			Sphere sphere = new Sphere(instance.PointAt(t), distance);
			while (true)
			{
				CurveIntersections intersections = Intersection.CurveSurface(instance, sphere.ToRevSurface(), 1e-12, 1e-12);
				if (intersections.Count == 0)
					break;

				double next = double.PositiveInfinity;
				foreach (IntersectionEvent intersection in intersections)
				{
					// Hits at or just beyond the current parameter are skipped so the walk only
					// advances and cannot stall on the sphere centre.
					if (intersection.ParameterA < t.Next(16))
						continue;
					if (intersection.ParameterA < next)
						next = intersection.ParameterA;
				}

				// Stops when no forward intersection remains, so the list always starts with the
				// domain start and may hold only that value.
				if (double.IsInfinity(next))
					break;

				ts.Add(next);
				t = next;
				sphere = new Sphere(instance.PointAt(t), distance);
			}

			return ts.ToArray();
		}

		#endregion

		#region modification

		public override BoundingBox BoundingBox(Rhino.Geometry.Curve instance)
		{
			return instance.GetBoundingBox(true);
		}

		public override double GetLength(Rhino.Geometry.Curve instance)
		{
			return instance.GetLength();
		}

		public override double FindClosestParameter(Rhino.Geometry.Curve instance, Point3d point)
		{
			return instance.ClosestPoint(point, out double t) ? t : double.NaN;
		}

		public override void FindPositionExtremes(Rhino.Geometry.Curve instance, Plane plane, out double minimum, out double maximum)
		{
			// only the local extremes along the plane normal are taken into account.
			double[] ts = instance.ExtremeParameters(plane.ZAxis);

			// evaluate all the parameters of these extrema and retain the minimums and maximums
			MinimumSearch<double> minimumSearch = new MinimumSearch<double>();
			MaximumSearch<double> maximumSearch = new MaximumSearch<double>();
			foreach (double t in ts)
			{
				// Signed distance from the plane, so points below the plane give negative values.
				double d = plane.DistanceTo(instance.PointAt(t));
				minimumSearch.Consider(d, t);
				maximumSearch.Consider(d, t);
			}

			minimum = minimumSearch.Instance;
			maximum = maximumSearch.Instance;
		}

		public override object FlipDirection(Rhino.Geometry.Curve instance)
		{
			return instance.Reverse();
		}

		/// <summary>
		/// Orients the instance curve to face as close as possible towards the provided guide vector.
		/// </summary>
		public override object FlipDirection(Rhino.Geometry.Curve instance, Vector3d guide)
		{
			if (instance.IsClosed)
				return instance;

			// The line starts at the curve start and runs along the guide; an end point projecting
			// to a negative parameter lies behind the start, so the curve is reversed.
			Line line = new Line(instance.PointAtStart, guide);
			if (line.ClosestParameter(instance.PointAtEnd) < 0)
				return FlipDirection(instance);

			return instance;
		}

		/// <summary>
		/// Orients the instance curve based on the provided reference plane and toggle.
		/// </summary>
		public override object FlipDirection(Rhino.Geometry.Curve instance, Plane guide, CurvePlaneOrientation orientation)
		{
			switch (orientation)
			{
				case CurvePlaneOrientation.Clockwise:
					// Curves whose orientation is neither clockwise nor counter-clockwise in the
					// plane are left unchanged.
					if (instance.ClosedCurveOrientation(guide) == CurveOrientation.CounterClockwise)
						return FlipDirection(instance);
					break;
				case CurvePlaneOrientation.AntiClockwise:
					if (instance.ClosedCurveOrientation(guide) == CurveOrientation.Clockwise)
						return FlipDirection(instance);
					break;
				case CurvePlaneOrientation.Convergent:
					if (instance.IsClosed)
						return instance;

					// Convergent makes the curve end nearer the plane origin than it starts; equal
					// distances keep the current direction.
					if (guide.Origin.DistanceTo(instance.PointAtStart) > guide.Origin.DistanceTo(instance.PointAtEnd))
						return FlipDirection(instance);
					break;
				case CurvePlaneOrientation.Divergent:
					if (instance.IsClosed)
						return instance;

					if (guide.Origin.DistanceTo(instance.PointAtStart) < guide.Origin.DistanceTo(instance.PointAtEnd))
						return FlipDirection(instance);
					break;
			}


			return instance;
		}

		public override Interval GetDomain(Rhino.Geometry.Curve instance)
		{
			return instance.Domain;
		}

		public override object SetDomain(Rhino.Geometry.Curve instance, Interval domain)
		{
			// Matching domains return the original; otherwise a duplicate is re-parameterised so
			// the input is not modified.
			if (instance.Domain.Equals(domain))
				return instance;

			instance = instance.DuplicateCurve();
			instance.Domain = domain;
			return instance;
		}

		/// <summary>
		/// Gets the domains of each of the curve's spans.
		/// </summary>
		public override Interval[] GetSpans(Rhino.Geometry.Curve instance)
		{
			Interval[] spans = new Interval[instance.SpanCount];
			for (int i = 0; i < spans.Length; i++)
				spans[i] = instance.SpanDomain(i);
			return spans;
		}

		public override object Trim(Rhino.Geometry.Curve instance, Interval domain)
		{
			return instance.Trim(domain);
		}

		public override void Split(Rhino.Geometry.Curve instance, double parameter, out object below, out object above)
		{
			// handle extremes that won't actually split
			if (parameter <= instance.Domain.Min)
			{
				below = null;
				above = instance;
				return;
			}

			if (parameter >= instance.Domain.Max)
			{
				below = instance;
				above = null;
				return;
			}

			below = instance.Trim(instance.Domain.Min, parameter);
			above = instance.Trim(parameter, instance.Domain.Max);
		}
		#endregion

		#region analysis

		public override bool IsClosed(Rhino.Geometry.Curve instance)
		{
			return instance.IsClosed;
		}

		public override bool IsPeriodic(Rhino.Geometry.Curve instance)
		{
			return instance.IsPeriodic;
		}

		/// <summary>
		/// Gets whether or not the curve instance could be reasonably be described as a linear line.
		/// </summary>
		public override bool IsLinear(Rhino.Geometry.Curve instance, double tolerance)
		{
			return instance.IsLinear(tolerance);
		}

		/// <summary>
		/// Fits a line to the points of the curve instance, and gets the maximum deviation.
		/// </summary>
		public override void IsLinear(Rhino.Geometry.Curve instance, out Line line, out double deviation)
		{
			// sampling 3 points per span is an arbitrary heuristic
			instance.DivideByCount(instance.SpanCount * 3, true, out Point3d[] pts);
			Line.TryFitLineToPoints(pts, out line /* first principal component is the least squares fit */);

			deviation = 0;
			foreach (Point3d pt in pts)
			{
				double dist = line.DistanceTo(pt, false);
				deviation = Math.Max(deviation, dist);
			}
		}

		/// <summary>
		/// Gets whether or not the curve instance could be reasonably be described to lie entirely on a single plane.
		/// </summary>
		public override bool IsPlanar(Rhino.Geometry.Curve instance, double tolerance)
		{
			return instance.IsPlanar(tolerance);
		}

		/// <summary>
		/// Fits a plane to the points of the curve instance, and gets the maximum deviation.
		/// </summary>
		public override void IsPlanar(Rhino.Geometry.Curve instance, out Plane plane, out double deviation)
		{
			// sampling 3 points per span is an arbitrary heuristic
			instance.DivideByCount(instance.SpanCount * 3, true, out Point3d[] pts);
			if (Plane.FitPlaneToPoints(pts, out plane) == PlaneFitResult.Failure)
			{
				// A failed plane fit is reported as NaN deviation, with the plane left as the fit
				// returned it.
				deviation = double.NaN;
				return;
			}

			deviation = 0;
			foreach (Point3d pt in pts)
			{
				double dist = Math.Abs(plane.DistanceTo(pt));
				deviation = Math.Max(deviation, dist);
			}
		}

		/// <summary>
		/// Tests whether the curve instance is continuous across a curve parameter.
		/// </summary>
		public override bool IsContinuous(Rhino.Geometry.Curve instance, double parameter, Continuity continuity)
		{
			return instance.IsContinuous(continuity, parameter);
		}

		/// <summary>
		/// Finds the parameters where the curve crosses a plane.
		/// </summary>
		public override double[] IntersectWith(Rhino.Geometry.Curve instance, Plane plane)
		{
			// Uses a fixed tolerance of 1e-6 for the plane intersection.
			CurveIntersections result = Intersection.CurvePlane(instance, plane, 1e-6);
			if (result.Count == 0)
				return new double[0];

			double[] parameters = new double[result.Count];
			for (int i = 0; i < result.Count; i++)
			{
				// overlaps are represented by the middle of the overlapping domain.
				if (result[i].IsOverlap)
				{
					parameters[i] = result[i].OverlapA.Mid;
				}
				else
				{
					parameters[i] = result[i].ParameterA;
				}
			}
			return parameters;
		}
		#endregion
	}
}
