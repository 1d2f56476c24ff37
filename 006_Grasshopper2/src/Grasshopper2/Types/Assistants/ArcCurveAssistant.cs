/*
 * Adapts RhinoCommon's Arc value to the generic curve operations of CurveAssistant<Arc>:
 * conversion, division, intersection, trimming, splitting, extension and evaluation. Most methods
 * treat parameters as angles in radians from the arc's AngleDomain. The conversions to ArcCurve
 * and NurbsCurve set the curve domain to that angle domain, so a parameter means the same point
 * before and after conversion. Several methods use CircleCurveAssistant helpers to turn lengths
 * and tolerances into angles. Extend handles its special cases first, then trims or resizes one
 * end per recursive call, and finally builds a polycurve with tangent lines.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;

namespace Grasshopper2.Types.Assistants;

public sealed class ArcCurveAssistant : CurveAssistant<Arc>
{
	
	/// <summary>
	/// Arc is a value type, so Reverse changes only this parameter's copy, which is then returned
	/// boxed.
	/// </summary>
	public override object FlipDirection(Arc instance)
	{
		instance.Reverse();
		return instance;
	}

	#region conversions

	public override NurbsCurve ConvertToNurbsCurve(Arc instance)
	{
		var curve = instance.ToNurbsCurve();
		// ToNurbsCurve gives its own parameterization; overwriting the domain lets angle
		// parameters from the other methods be used on the converted curve.
		curve.Domain = instance.AngleDomain;
		return curve;
	}

	public override Curve ConvertToRhinoCurve(Arc instance)
	{
		return new ArcCurve(instance) { Domain = instance.AngleDomain };
	}

	public override Polyline ConvertToPolyline(Arc instance, double deviation, double angle)
	{
		if (deviation <= 0.0)
		{
			throw new ArgumentException("Absolute deviation must be strictly positive.");
		}
		if (angle <= 0.0)
		{
			throw new ArgumentException("Angle deviation must be strictly positive.");
		}

		double t0 = instance.AngleDomain.T0;
		double t1 = instance.AngleDomain.T1;
		// The step angle comes from the radius and both tolerances, so larger radii or tighter
		// deviations give more samples.
		double maxAngle = CircleCurveAssistant.CircularApproximation(instance.Radius, deviation, angle);

		// The samples run from T0 toward T1; the next check appends the exact end point when the
		// last sample stops short of T1.
		double[] parameters = FloatingPointExtensionMethods.ArrayTo(t0, t1, maxAngle);
		// Capacity is one above the sample count, leaving room for the end point that may be
		// appended.
		var points = new Polyline(parameters.Length + 1);
		for (int i = 0; i < parameters.Length; i++)
		{
			points.Add(instance.PointAt(parameters[i]));
		}

		// When the last sampled parameter falls short of T1, the arc end point is appended to finish
		// the polyline.
		if (!parameters.Last().Equals(t1))
		{
			points.Add(instance.PointAt(t1));
		}
		return points;
	}

	/// <summary>
	/// An arc is a single segment, so exploding, recursively or not, gives back just the arc.
	/// </summary>
	public override object[] Explode(Arc instance)
	{
		return new object[] { instance };
	}

	public override object[] ExplodeRecursive(Arc instance)
	{
		return new object[] { instance };
	}
	#endregion 


	public override double[] DivideByCount(Arc instance, int count)
	{
		if (count < 0)
		{
			throw new ArgumentException("Count may not be negative.");
		}

		double t0 = instance.AngleDomain.T0;
		double t1 = instance.AngleDomain.T1;
		double[] parameters = FloatingPointExtensionMethods.ArrayTo(t0, t1, count);

		// for consistency
		if (instance.IsCircle)
		{
			// On a circle, T1 lands on the same point as T0, so the last parameter is dropped to
			// avoid a duplicate point.
			parameters = parameters.RemoveAt(parameters.Length - 1);
		}

		return parameters;
	}

	public override double[] DivideByLength(Arc instance, double length)
	{
		if (length <= 0.0)
		{
			throw new ArgumentException("Length must be strictly positive.");
		}

		double arcLength = instance.Length;
		if (arcLength.Equals(0.0)) // zero-length arc
		{
			// A zero-length arc gives a single parameter of 0.0.
			return new double[1];
		}

		// The step length becomes a step angle by proportion. Example: radius 2 and angle π give
		// length 2π, so a length of 1 becomes an angle of 0.5 rad.
		double angle = instance.Angle * length / arcLength;
		double t0 = instance.AngleDomain.T0;
		double t1 = instance.AngleDomain.T1;
		return FloatingPointExtensionMethods.ArrayTo(t0, t1, angle);
	}

	public override double[] DivideByDistance(Arc instance, double distance)
	{
		if (distance <= 0.0)
		{
			throw new ArgumentException("Distance must be strictly positive.");
		}

		// Chord length c on radius r spans an angle of 2·asin(c/2r); a distance above the diameter
		// makes asin return NaN, and only the start parameter is given then.
		double angle = 2.0 * Math.Asin(0.5 * distance / instance.Radius);
		// Example: radius 1 and distance 1 give an angle of 2·asin(0.5) = π/3.
		double t0 = instance.AngleDomain.T0;
		double t1 = instance.AngleDomain.T1;
		if (double.IsNaN(angle))
		{
			return new[] { t0 };
		}

		return FloatingPointExtensionMethods.ArrayTo(t0, t1, angle);
	}

	public override double[] IntersectWith(Arc instance, Plane plane)
	{
		// reuse circle solution delegates
		var circle = new Circle(instance);
		// A parameter counts only if its point on the full circle lies within ZeroTolerance of the
		// arc's closest point, which removes hits on the missing part of the circle.
		bool IsOnArc(double t)
		{
			var pt1 = circle.PointAt(t);
			var pt2 = instance.ClosestPoint(pt1);
			return pt1.DistanceTo(pt2) < RhinoMath.ZeroTolerance;
		};

		// The plane is intersected with the arc's full circle, and the one or two circle
		// parameters are then filtered by IsOnArc; any other outcome gives an empty array.
		var intersection = Intersection.PlaneCircle(plane, circle, out double t0, out double t1);
		switch (intersection)
		{
			case PlaneCircleIntersection.Tangent:
				if (IsOnArc(t0))
				{
					return new double[] { t0 };
				}
				break;
			case PlaneCircleIntersection.Secant:
				if (IsOnArc(t0))
				{
					if (IsOnArc(t1))
					{
						return new double[] { t0, t1 };
					}
					return new double[] { t0 };
				}
				else if (IsOnArc(t1))
				{
					return new double[] { t1 };
				}
				break;
		}

		return Array.Empty<double>();
	}

	public override object Trim(Arc instance, Interval domain)
	{
		// Circles wrap across the seam. Example: domain (5, 1) becomes (5, 1 + 2π ≈ 7.28), an arc
		// of about 2.28 rad. A span of 2π or more returns the full circle.
		if (instance.IsCircle)
		{
			double p0 = domain.T0;
			double p1 = domain.T1;
			if (p1 <= p0)
			{
				p1 += RhinoMath.TwoPI;
			}
			if (p1 - p0 >= RhinoMath.TwoPI)
			{
				return instance;
			}

			return new Arc(new Circle(instance.Plane, instance.Radius), new Interval(p0, p1));
		}

		// The interval is sorted before it is intersected with the arc's own domain, so trimming
		// never goes past the arc's ends.
		double t0 = Math.Min(domain.T0, domain.T1);
		double t1 = Math.Max(domain.T0, domain.T1);
		var trimmedDomain = Interval.FromIntersection(instance.AngleDomain, new(t0, t1));

		if (domain.T0 <= domain.T1)
		{
			return new Arc(new Circle(instance.Plane, instance.Radius), trimmedDomain);
		}
		// A reversed domain is rebuilt as a three-point arc from the T1 point through the midpoint
		// to the T0 point, which reverses the direction of the trimmed piece.
		return new Arc(instance.PointAt(trimmedDomain.T1), instance.PointAt(trimmedDomain.Mid), instance.PointAt(trimmedDomain.T0));
	}

	public override void Split(Arc instance, double parameter, out object? below, out object? above)
	{
		// The split parameter is normalized against the angle domain. Values at or before the
		// start put the whole arc in above, and values at or past the end put it in below. A
		// circle is never split and is always returned as above.
		double t = instance.AngleDomain.NormalizedParameterAt(parameter);
		if (t <= 0.0 || instance.IsCircle)
		{
			below = null;
			above = instance;
			return;
		}
		else if (t >= 1.0)
		{
			below = instance;
			above = null;
			return;
		}

		// Both pieces are built on the same plane and radius with the split angle as their shared
		// end, so they meet exactly.
		var below1 = new Interval(instance.AngleDomain.T0, parameter);
		var above1 = new Interval(parameter, instance.AngleDomain.T1);
		below = new Arc(new Circle(instance.Plane, instance.Radius), below1);
		above = new Arc(new Circle(instance.Plane, instance.Radius), above1);
	}

	/// <summary>
	/// Each special case returns early. Negative lengths shorten an end and positive lengths
	/// lengthen it. Line style adds a tangent line, and other styles widen the angle domain.
	/// Recursive calls pass CurveExtension.Zero for the end already handled.
	/// </summary>
	public override object? Extend(
		Arc instance,
		CurveExtension start,
		CurveExtension end)
	{
		// special case 0 radius tiny circles to return the circle
		if (instance.Radius.Equals(0.0))
		{
			return instance;
		}

		// special case deactivated extensions
		if (start.Length.Equals(0.0))
		{
			if (end.Length.Equals(0.0))
			{
				return instance;
			}
		}

		// special case circles - they can't be extended
		if (instance.IsCircle && start.Length >= 0.0 && end.Length >= 0.0)
		{
			return instance;
		}

		// negative extensions that consume the entire arc leave nothing.
		if (start.Length + end.Length < -instance.Length)
		{
			return null;
		}

		// special case to return a complete circle
		if (CompleteCircle(instance, start, end))
		{
			return new Circle(instance.Plane, instance.Radius);
		}

		// if the negative extensions stay within the arc, rely on trim first.
		if (start.Length < 0.0 && -start.Length < instance.Length)
		{
			// The start is trimmed first and the recursive call handles the end. A negative length
			// beyond the arc's length skips this step and is cut from the polycurve further down.
			return Extend(TrimArcStart(instance, start.Length), CurveExtension.Zero, end);
		}
		else if (end.Length < 0.0 && -end.Length < instance.Length)
		{
			return Extend(TrimArcEnd(instance, end.Length), start, CurveExtension.Zero);
		}

		// resize the arc first if the style is not to rebuild it.
		// we don't need to do this for the tangent extensions
		if (start.Length > 0.0 && start.Style != CurveExtensionStyle.Line)
		{
			// Widening moves T0 outward from the domain whichever way the domain runs, so
			// increasing domains lower T0 and decreasing domains raise it.
			double angleChange = CircleCurveAssistant.AnglePerLength(instance.Radius, start.Length);
			var domain = instance.AngleDomain;
			if (domain.IsIncreasing)
			{
				domain.T0 -= angleChange;
			}
			else
			{
				domain.T0 += angleChange;
			}
			instance.AngleDomain = domain;

			return Extend(instance, CurveExtension.Zero, end);
		}
		else if (end.Length > 0.0 && end.Style != CurveExtensionStyle.Line)
		{
			// Same as the start case, but T1 moves outward.
			double angleChange = CircleCurveAssistant.AnglePerLength(instance.Radius, end.Length);
			var domain = instance.AngleDomain;
			if (domain.IsIncreasing)
			{
				domain.T1 += angleChange;
			}
			else
			{
				domain.T1 -= angleChange;
			}
			instance.AngleDomain = domain;

			return Extend(instance, start, CurveExtension.Zero);
		}

		// construct the polycurve
		var tangent0 = ArcExtensionLineAtStart(instance, start);
		// Each line exists only for a positive Line-style extension; otherwise it is Line.Unset
		// and is left out of the polycurve.
		var tangent1 = ArcExtensionLineAtEnd(instance, end);

		if (tangent0.IsValid || tangent1.IsValid)
		{
			var curve = new PolyCurve();
			if (tangent0.IsValid)
			{
				curve.Append(tangent0);
			}

			curve.Append(instance);

			if (tangent1.IsValid)
			{
				curve.Append(tangent1);
			}

			// Typed as Curve so the splits below can replace it with a piece of the polycurve.
			Curve res = curve;

			// cut off the remaining negative extensions from the polycurve.
			if (start.Length < 0.0 && res.LengthParameter(-start.Length, out double splitter, 1e-16))
			{
				// The piece after the split point is kept, removing the remaining start length
				// measured from the start.
				res = res.Split(splitter)[1];
			}

			if (end.Length < 0.0 && res.LengthParameter(res.GetLength() + end.Length, out splitter, 1e-16))
			{
				// The split point is measured back from the total length, and the piece before it
				// is kept.
				res = res.Split(splitter)[0];
			}

			return res;
		}

		throw new InvalidOperationException("Should we be able to reach this point?");
	}

	/// <returns>True if the arc should be extened into a complete circle</returns>
	private static bool CompleteCircle(Arc instance, CurveExtension start, CurveExtension end)
	{
		// The arc becomes a circle only if the total extension is positive, reaches the
		// circumference, and no positive side uses Line style. Example: radius 1, arc length π,
		// extensions 2 and 1.5 give π + 3.5 ≈ 6.64 ≥ 6.28, so the result is a circle.
		double extension = start.Length + end.Length;
		if (extension <= 0.0)
		{
			return false;
		}

		double arcLength = instance.Length;
		double circumference = instance.Circumference;
		if (arcLength + extension < circumference)
		{
			return false;
		}
		if (start.Length > 0.0 && start.Style == CurveExtensionStyle.Line)
		{
			return false;
		}
		if (end.Length > 0.0 && end.Style == CurveExtensionStyle.Line)
		{
			return false;
		}

		return true;
	}

	private static Arc TrimArcStart(Arc instance, double length)
	{
		// The sign of length is dropped, and T0 moves inward by the angle that matches the length,
		// following the direction of the domain.
		double angleChange = CircleCurveAssistant.AnglePerLength(instance.Radius, Math.Abs(length));
		var domain = instance.AngleDomain;
		if (domain.IsIncreasing)
		{
			domain.T0 += angleChange;
		}
		else
		{
			domain.T0 -= angleChange;
		}
		instance.AngleDomain = domain;

		return instance;
	}

	private static Arc TrimArcEnd(Arc instance, double length)
	{
		// Mirrors TrimArcStart, moving T1 inward instead.
		double angleChange = CircleCurveAssistant.AnglePerLength(instance.Radius, Math.Abs(length));
		var domain = instance.AngleDomain;
		if (domain.IsIncreasing)
		{
			domain.T1 -= angleChange;
		}
		else
		{
			domain.T1 += angleChange;
		}
		instance.AngleDomain = domain;

		return instance;
	}

	private static Line ArcExtensionLineAtStart(Arc instance, CurveExtension extension)
	{
		// no tangent line for negative extensions or zero extensions
		if (extension.Length <= 0.0)
		{
			// Line.Unset tells Extend to leave this side out of the polycurve.
			return Line.Unset;
		}
		if (extension.Style != CurveExtensionStyle.Line)
		{
			return Line.Unset;
		}

		double t0 = instance.AngleDomain.T0;
		var pt1 = instance.PointAt(t0);

		var tangent = instance.TangentAt(t0);
		// The line runs backward along the start tangent and ends exactly at the arc's start, so
		// the polycurve stays continuous.
		var pt0 = pt1 - tangent * extension.Length;

		return new Line(pt0, pt1);
	}

	private static Line ArcExtensionLineAtEnd(Arc instance, CurveExtension extension)
	{
		// no tangent line for negative extensions or zero extensions
		if (extension.Length <= 0.0)
		{
			return Line.Unset;
		}
		if (extension.Style != CurveExtensionStyle.Line)
		{
			return Line.Unset;
		}

		double t1 = instance.AngleDomain.T1;
		var pt0 = instance.PointAt(t1);

		var tangent = instance.TangentAt(t1);
		// The line starts at the arc's end and runs forward along the end tangent.
		var pt1 = pt0 + tangent * extension.Length;

		return new Line(pt0, pt1);
	}

	#region geometric properties

	public override bool IsLinear(Arc instance, double tolerance)
	{
		// Linear means the deviation from the best-fit line is within tolerance.
		IsLinear(instance, out _, out double deviation);
		return deviation <= tolerance;
	}

	public override void IsLinear(Arc instance, out Line line, out double deviation)
	{
		if (instance.IsCircle)
		{
			line = new Line(instance.PointAt(0.0), instance.PointAt(Math.PI));
			deviation = instance.Radius; // approximation
		}
		else
		{
			// The chord is moved halfway toward the arc midpoint, which splits the bulge evenly on
			// both sides. Example: for a semicircle of radius 1 the chord midpoint is the centre,
			// the arc midpoint is 1 away, and the deviation is 0.5.
			line = new Line(instance.StartPoint, instance.EndPoint);

			var pt0 = instance.MidPoint;
			var pt1 = line.PointAt(0.5);
			var translation = 0.5 * (pt0 - pt1);
			line.From += translation;
			line.To += translation;
			deviation = translation.Length;
		}
	}

	public override bool IsPlanar(Arc instance, double tolerance)
	{
		return true;
	}

	/// <summary>
	/// An arc always lies in its own plane, so the deviation is zero.
	/// </summary>
	public override void IsPlanar(Arc instance, out Plane plane, out double deviation)
	{
		plane = instance.Plane;
		deviation = 0.0;
	}

	public override bool IsClosed(Arc instance)
	{
		return instance.IsCircle;
	}

	public override bool IsPeriodic(Arc instance)
	{
		return false;
	}
	#endregion 

	public override Interval GetDomain(Arc instance)
	{
		return instance.AngleDomain;
	}

	public override object SetDomain(Arc instance, Interval domain)
	{
		return new ArcCurve(instance) { Domain = domain };
	}

	public override Interval[] GetSpans(Arc instance)
	{
		return new Interval[] { instance.AngleDomain };
	}

	public override double FindClosestParameter(Arc instance, Point3d point)
	{
		return instance.ClosestParameter(point);
	}

	public override double FindFurthestParameter(Arc instance, Point3d point)
	{
		if (!instance.IsValid)
		{
			return double.NaN;
		}

		// The furthest point on the full circle is the antipode of the closest one: π is added and
		// the result wrapped into [0, 2π). That point is then projected back onto the arc, so an
		// arc that does not include it gets its nearest arc point.
		var circle = new Circle(instance.Plane, instance.Radius);
		circle.ClosestParameter(point, out double p);
		p += Math.PI;
		p = Maths.Wrap(p, 0.0, RhinoMath.TwoPI);
		point = circle.PointAt(p);
		return instance.ClosestParameter(point);
	}

	public override void FindPositionExtremes(Arc instance, Plane plane, out double minimum, out double maximum)
	{
		var curve = new ArcCurve(instance);
		// Extremes are found along the plane normal and compared with the arc's end points.
		double[] positions = curve.ExtremeParameters(plane.Normal);
		double d0 = plane.DistanceTo(instance.StartPoint);
		double d1 = plane.DistanceTo(instance.EndPoint);
		// Minimum and maximum start as the angles of whichever end point is nearer or further
		// along the plane normal. They change only if an interior extreme beats both ends.
		minimum = d0 <= d1 ? instance.StartAngle : instance.EndAngle;
		maximum = d0 <= d1 ? instance.EndAngle : instance.StartAngle;

		// evaluate and compare:
		var min = Math.Min(d0, d1);
		var max = Math.Max(d0, d1);
		foreach (double parameter in positions)
		{
			var pt = curve.PointAt(parameter);
			double value = plane.DistanceTo(pt);
			if (value < min)
			{
				min = value;
				// Outputs are arc parameters, so each extreme point is mapped back through
				// ClosestParameter rather than taking the ArcCurve parameter.
				minimum = instance.ClosestParameter(pt);
			}

			if (value > max)
			{
				max = value;
				maximum = instance.ClosestParameter(pt);
			}
		}
	}

	public override void FindCurvatureExtremes(Arc instance, out double minimum, out double maximum)
	{
		minimum = instance.AngleDomain.Min;
		maximum = minimum;
	}

	public override double[] FindInflections(Arc instance)
	{
		return Array.Empty<double>();
	}

	public override void GetEndPoints(Arc instance, out Point3d start, out Point3d end)
	{
		start = instance.StartPoint;
		end = instance.EndPoint;
	}

	public override void GetEndTangents(Arc instance, out Vector3d start, out Vector3d end)
	{
		var domain = instance.AngleDomain;
		start = instance.TangentAt(domain.T0);
		end = instance.TangentAt(domain.T1);
	}

	public override BoundingBox BoundingBox(Arc instance)
	{
		return instance.BoundingBox();
	}

	public override Point3d EvaluatePosition(Arc instance, double parameter)
	{
		return instance.PointAt(parameter);
	}

	public override Vector3d EvaluateTangent(Arc instance, double parameter, CurveEvaluationSide side)
	{
		return instance.TangentAt(parameter);
	}

	public override Vector3d EvaluateCurvature(Arc instance, double parameter, CurveEvaluationSide side)
	{
		if (instance.Radius.Equals(0.0))
		{
			return Vector3d.Unset;
		}

		var pt = instance.PointAt(parameter);
		// The curvature vector points from the point to the centre with length 1/radius. Example:
		// radius 4 gives length 0.25.
		var dir = instance.Center - pt;
		dir.Unitize();
		dir *= 1.0 / instance.Radius;
		return dir;
	}

	public override Plane EvaluatePerpendicular(Arc instance, double parameter, CurveEvaluationSide side)
	{
		var pt = instance.PointAt(parameter);
		var tangent = instance.TangentAt(parameter);
		// The radial direction becomes the plane's y-axis, and its cross product with the tangent
		// becomes the x-axis.
		var xAxis = pt - instance.Center;
		var yAxis = Vector3d.CrossProduct(xAxis, tangent);
		return new Plane(pt, yAxis, xAxis);
	}

	public override Vector3d[] EvaluateDerivatives(Arc instance, double parameter, CurveEvaluationSide side, int count)
	{
		// The ArcCurve carries the angle domain, so the parameter means the same as elsewhere in
		// this class.
		var curve = ConvertToRhinoCurve(instance);
		return curve.DerivativeAt(parameter, count, side);
	}

	public override double GetLength(Arc instance)
	{
		return instance.Length;
	}

	public override bool LengthAtParameter(Arc instance, double parameter, out double length)
	{
		if (!instance.AngleDomain.IncludesParameter(parameter))
		{
			// Outside the domain only a circle still gives a length, taken as the fraction of a
			// full turn times the circumference. Example: −π/2 gives a quarter of the
			// circumference.
			if (instance.IsCircle)
			{
				// prevent negative lengths:
				double f = parameter / RhinoMath.TwoPI;
				length = Math.Abs(f * instance.Circumference);
				return true;
			}

			length = double.NaN;
			return false;
		}

		// length is an estimate for non-circles, for circles we could be exact if needs must.
		if (instance.Radius.Equals(0.0))
		{
			// A zero-radius arc inside its domain reports zero length and returns false.
			length = 0.0;
			return false;
		}

		// Length grows in proportion to the angle travelled from T0. The absolute value keeps it
		// positive for decreasing domains.
		length = Math.Abs((parameter - instance.AngleDomain.T0) / instance.AngleDomain.Length) * instance.Length;
		return true;
	}

	public override bool ParameterAtLength(Arc instance, double length, out double parameter)
	{
		double arcLength = instance.Length;
		// When FitToLength rejects the length, the result is NaN and false.
		if (!FitToLength(ref length, arcLength))
		{
			parameter = double.NaN;
			return false;
		}

		var domain = instance.AngleDomain;
		// A zero-length arc maps every length to T0, which also avoids dividing by zero.
		parameter = arcLength > 0.0 ? domain.ParameterAt(length / arcLength) : domain.T0;
		return true;
	}

	public override Discontinuity[] FindDiscontinuities(Arc instance, DiscontinuityLevel order)
	{
		// A closed circle has no ends to report; an open arc has positional breaks at its start
		// and end angles.
		if (instance.IsCircle)
		{
			return Array.Empty<Discontinuity>();
		}

		return new Discontinuity[]
		{
			new Discontinuity(instance.StartAngle, DiscontinuityLevel.G0_Position),
			new Discontinuity(instance.EndAngle, DiscontinuityLevel.G0_Position)
		};
	}
}
