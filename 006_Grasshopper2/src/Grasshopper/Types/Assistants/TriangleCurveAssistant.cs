/*
 * Exposes a triangle to the generic curve machinery as a closed three-segment polyline whose
 * domain runs from 0 to 3. Parameter i is corner i, so 0 is A, 1 is B, 2 is C and 3 is A again,
 * and each unit span covers one edge. Most queries either build the closed corner array A, B, C, A
 * and run the point-list helpers on it, or convert to a polyline or polyline curve and hand the
 * work to RhinoCommon. Operations whose result is no longer a triangle, such as trimming,
 * splitting or setting a new domain, return polylines or polyline curves instead.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using Rhino.Collections;

using Grasshopper.Types;
using Grasshopper.Types.Shapes;
using Grasshopper.Types.Assistant;

using static Grasshopper.Extensions.ArrayEx;
using static Grasshopper.Extensions.FloatingPointExtensionMethods;
using static Grasshopper.Extensions.PointListExtensionMethods;
using static Grasshopper.Extensions.VectorExtensionMethods;

namespace Grasshopper.Types.Assistants
{
    public sealed class TriangleCurveAssistant : CurveAssistant<Triangle>
    {
        public override NurbsCurve ConvertToNurbsCurve(Triangle instance)
        {
            return instance.ToPolyline().ToNurbsCurve();
        }

        public override Curve ConvertToRhinoCurve(Triangle instance)
        {
            return new PolylineCurve(instance.ToPolyline());
        }

        /// <summary>
        /// The deviation and angle arguments are ignored because the three straight edges are
        /// already an exact polyline.
        /// </summary>
        public override Polyline ConvertToPolyline(Triangle instance, double deviation, double angle)
        {
            return instance.ToPolyline();
        }

        /// <summary>
        /// Repeating A at the end closes the list, so point index i matches curve parameter i and
        /// the last edge C to A spans parameters 2 to 3.
        /// </summary>
        private static Point3d[] AsArray(Triangle instance)
        {
            return new[] { instance.A, instance.B, instance.C, instance.A };
        }

        public override Object[] Explode(Triangle instance)
        {
            return new Object[] { instance.AB, instance.BC, instance.CA };
        }

        public override Object[] ExplodeRecursive(Triangle instance)
        {
            return Explode(instance);
        }

        public override double[] DivideByCount(Triangle instance, int count)
        {
            // The count is applied to the closed four-point list, so the division runs over the
            // whole perimeter, including the closing edge.
            AsArray(instance).DivideByCount(count, out var parameters, out _);

            return parameters;
        }

        public override double[] DivideByLength(Triangle instance, double length)
        {
            return instance.ToPolyline().ToPolylineCurve().DivideByLength(length, true);
        }

        /// <summary>
        /// Each edge is intersected within its own parameter range (AB over 0–1, BC over 1–2, CA
        /// over 2–3), so the results are already in triangle parameters. The inequality checks drop
        /// a hit on a corner that an earlier edge has already reported. A hit at 3.0 is dropped
        /// because it is the same point as parameter 0.
        /// </summary>
        public override double[] IntersectWith(Triangle instance, Plane plane)
        {
            IEnumerable<double> solve()
            {
                if (plane.IntersectWithLine(new Line(instance.A, instance.B), 0.0, 1.0, out double t0) is true)
                    yield return t0;

                if (plane.IntersectWithLine(new Line(instance.B, instance.C), 1.0, 2.0, out double t1) is true && t1 != t0)
                    yield return t1;

                if (plane.IntersectWithLine(new Line(instance.C, instance.A), 2.0, 3.0, out double t2) is true && t2 != t1 && t2 != 3.0 && !double.IsNaN(t2))
                    yield return t2;
            }

            return Create(solve());
        }

        public override Object FlipDirection(Triangle instance)
        {
            // Swapping B and C reverses the direction of travel while A stays the start and end
            // point.
            return new Triangle(instance.A, instance.C, instance.B);
        }

        public override Object FlipDirection(Triangle instance, Vector3d guide)
        {
            // Returns the triangle unchanged.
            return instance;
        }

        /// <summary>
        /// Flips only when the current winding, seen in the guide plane, is the opposite of the
        /// requested one. Any other combination of orientations returns the input as it is.
        /// </summary>
        public override Object FlipDirection(Triangle instance, Plane guide, CurvePlaneOrientation orientation)
        {
            var points = AsArray(instance);

            switch (orientation)
            {
                case CurvePlaneOrientation.Clockwise when points.Orientation(guide) is CurvePlaneOrientation.AntiClockwise:
                    return FlipDirection(instance);
                case CurvePlaneOrientation.AntiClockwise when points.Orientation(guide) is CurvePlaneOrientation.Clockwise:
                    return FlipDirection(instance);
            }

            return instance;
        }

        public override Object Trim(Triangle instance, Interval domain)
        {
            // The result is a polyline over the chosen sub-domain of the closed corner list, not a
            // triangle.
            return new Polyline(AsArray(instance).Trim(domain.T0, domain.T1));
        }

        /// <summary>
        /// Both halves come from the closed corner list, so for a parameter of 1.5 the part below
        /// runs A, B and the midpoint of BC, and the part above runs from that midpoint through C
        /// back to A.
        /// </summary>
        public override void Split(Triangle instance, double parameter, out Object below, out Object above)
        {
            var points = AsArray(instance);

            below = new Polyline(points.Trim(0.0, parameter));
            above = new Polyline(points.Trim(parameter, 3.0));
        }

        public override Object Extend(Triangle instance, CurveExtension start, CurveExtension end)
        {
            return instance;
        }

        /// <summary>
        /// When no line can be fitted, the deviation is NaN and `NaN &lt;= tolerance` is false, so
        /// the triangle is reported as not linear.
        /// </summary>
        public override bool IsLinear(Triangle instance, double tolerance)
        {
            IsLinear(instance, out _, out double deviation);

            return deviation <= tolerance;
        }

        public override void IsLinear(Triangle instance, out Line line, out double deviation)
        {
            if (Line.TryFitLineToPoints(new[] { instance.A, instance.B, instance.C }, out line) is false)
            {
                line = Line.Unset;
                deviation = double.NaN;

                return;
            }

            // The deviation is the largest distance of any corner from the fitted infinite line. A
            // collinear triangle gives 0.
            deviation = Maths.Max(line.DistanceTo(instance.A, false), line.DistanceTo(instance.B, false), line.DistanceTo(instance.C, false));
        }

        /// <summary>
        /// Three points always lie in one plane, so planarity holds for any tolerance.
        /// </summary>
        public override bool IsPlanar(Triangle instance, double tolerance)
        {
            return true;
        }

        public override void IsPlanar(Triangle instance, out Plane plane, out double deviation)
        {
            // The circumcircle passes through all three corners, so its plane contains the
            // triangle exactly and the deviation is zero.
            plane = instance.CircumCircle.Plane;
            deviation = 0.0;
        }

        public override bool IsClosed(Triangle instance)
        {
            return true;
        }

        public override bool IsPeriodic(Triangle instance)
        {
            return false;
        }

        /// <summary>
        /// Only integer parameters fall on corners, where the curve has a kink. Any other parameter
        /// lies inside a straight edge, so the requested continuity level is not consulted.
        /// </summary>
        public override bool IsContinuous(Triangle instance, double parameter, Continuity continuity)
        {
            return parameter.IsInteger32() is false;
        }

        public override Interval GetDomain(Triangle instance)
        {
            return new Interval(0.0, 3.0);
        }

        public override Object SetDomain(Triangle instance, Interval domain)
        {
            // The default domain keeps the triangle type. Any other domain forces a conversion to
            // a polyline curve, because the triangle parameterisation is fixed at 0–3.
            if (domain.T0 == 0.0 && domain.T1 == 3.0)
                return instance;

            PolylineCurve curve = new PolylineCurve(instance.ToPolyline());
            curve.Domain = domain;
            return curve;
        }

        public override Interval[] GetSpans(Triangle instance)
        {
            return new[]
            {
                new Interval(0, 1),
                new Interval(1, 2),
                new Interval(2, 3),
            };
        }

        /// <summary>
        /// Projects onto the edges only, so a point inside the triangle still gets a parameter on
        /// the boundary.
        /// </summary>
        public override double FindClosestParameter(Triangle instance, Point3d point)
        {
            return instance.ClosestParameterOnBoundary(point);
        }

        /// <summary>
        /// The furthest point of a triangle from any point is always one of its corners, so only
        /// the three squared corner distances are compared. Ties go to A, then B: if A and C are
        /// both 5 away and B is 3, the result is 0.0.
        /// </summary>
        public override double FindFurthestParameter(Triangle instance, Point3d point)
        {
            double lineSq = point.DistanceToSquared(instance.A);
            double lenSq = point.DistanceToSquared(instance.B);
            double extSq = point.DistanceToSquared(instance.C);

            if (lineSq >= lenSq && lineSq >= extSq)
                return 0.0;
            if (lenSq >= extSq)
                return 1.0;
            else
                return 2.0;
        }

        public override void FindPositionExtremes(Triangle instance, Plane plane, out double minimum, out double maximum)
        {
            var minSearch = new Maths.MinimumSearch<int>();
            var maxSearch = new Maths.MaximumSearch<int>();

            double distance = plane.DistanceTo(instance.A);
            minSearch.Consider(distance, 0);
            maxSearch.Consider(distance, 0);
            distance = plane.DistanceTo(instance.B);
            minSearch.Consider(distance, 1);
            maxSearch.Consider(distance, 1);
            distance = plane.DistanceTo(instance.C);
            minSearch.Consider(distance, 2);
            maxSearch.Consider(distance, 2);

            minimum = minSearch.Instance;
            maximum = maxSearch.Instance;
        }

        public override void FindCurvatureExtremes(Triangle instance, out double minimum, out double maximum)
        {
            minimum = 0;
            maximum = 0;
        }

        public override double[] FindInflections(Triangle instance)
        {
            return new double[0];
        }

        /// <summary>
        /// A closed curve starts and ends at the same corner.
        /// </summary>
        public override void GetEndPoints(Triangle instance, out Point3d start, out Point3d end)
        {
            start = instance.A;
            end = start;
        }

        public override void GetEndTangents(Triangle instance, out Vector3d start, out Vector3d end)
        {
            // The start tangent follows the first edge out of A, and the end tangent follows the
            // closing edge C to A as it arrives back at A.
            start = instance.B - instance.A;
            end = instance.A - instance.C;
            start.Unitize();
            end.Unitize();
        }

        public override BoundingBox BoundingBox(Triangle instance)
        {
            return instance.BoundingBox;
        }

        public override Point3d EvaluatePosition(Triangle instance, double parameter)
        {
            return instance.PointAlongBoundary(parameter);
        }

        public override Vector3d EvaluateTangent(Triangle instance, double parameter, CurveEvaluationSide side)
        {
            // Returns the unit vector that points from `to` towards `from`.
            Vector3d Unit(Point3d from, Point3d to)
            {
                Vector3d vector = from - to;
                vector.Unitize();
                return vector;
            }

            // After wrapping, a corner parameter picks its edge by `side`: Below takes the edge
            // arriving at the corner, and any other side takes the edge leaving it. At 0 with
            // Below, the result is the direction of CA arriving at A.
            parameter = Maths.Wrap(parameter, 0.0, 3.0);

            if (parameter.Equals(0.0))
            {
                switch (side)
                {
                    case CurveEvaluationSide.Below:
                        return Unit(instance.A, instance.C);
                    default:
                        return Unit(instance.B, instance.A);
                }
            }

            if (parameter.Equals(1.0))
            {
                switch (side)
                {
                    case CurveEvaluationSide.Below:
                        return Unit(instance.B, instance.A);
                    default:
                        return Unit(instance.C, instance.B);
                }
            }

            if (parameter.Equals(2.0))
            {
                switch (side)
                {
                    case CurveEvaluationSide.Below:
                        return Unit(instance.C, instance.B);
                    default:
                        return Unit(instance.A, instance.C);
                }
            }

            // Off the corners, the tangent is the constant direction of the edge that holds the
            // parameter.
            if (parameter < 1.0) return Unit(instance.B, instance.A);
            if (parameter < 2.0) return Unit(instance.C, instance.B);
            return Unit(instance.A, instance.C);
        }

        public override Vector3d EvaluateCurvature(Triangle instance, double parameter, CurveEvaluationSide side)
        {
            return Vector3d.Zero;
        }

        public override Plane EvaluatePerpendicular(Triangle instance, double parameter, CurveEvaluationSide side)
        {
            return new Plane(instance.PointAlongBoundary(parameter), EvaluateTangent(instance, parameter, side));
        }

        /// <summary>
        /// Only the first entry is filled. It is the full edge vector of the span that holds the
        /// parameter: for 1.5, sub is 1 and add is 2, giving C − B. Each edge is one unit of
        /// parameter long, so this vector is the first derivative with respect to the parameter.
        /// </summary>
        public override Vector3d[] EvaluateDerivatives(Triangle instance, double parameter, CurveEvaluationSide side, int count)
        {
            int sub = (int)parameter % 3;
            int add = (sub + 1) % 3;

            Point3d min = instance.PointAlongBoundary(sub);
            Point3d max = instance.PointAlongBoundary(add);

            var derivatives = new Vector3d[count];

            derivatives[0] = max - min;
            return derivatives;
        }

        public override double GetLength(Triangle instance)
        {
            return instance.Perimeter;
        }

        public override bool LengthToParameter(Triangle instance, double length, out double parameter)
        {
            // The point-list helper signals failure with NaN, which becomes a false return.
            parameter = AsArray(instance).ParameterAtLength(length);

            return !double.IsNaN(parameter);
        }

        public override bool ParameterToLength(Triangle instance, double parameter, out double length)
        {
            length = AsArray(instance).LengthAtParameter(parameter);

            return !double.IsNaN(length);
        }

        public override CurveDiscontinuity[] FindDiscontinuities(Triangle instance, Continuity continuityLimit)
        {
            // Every corner is reported as a C0 break whatever the limit. Parameter 3 is left out
            // because it coincides with parameter 0.
            return new[]
            {
                new CurveDiscontinuity(0, Continuity.C0_locus_continuous),
                new CurveDiscontinuity(1, Continuity.C0_locus_continuous),
                new CurveDiscontinuity(2, Continuity.C0_locus_continuous),
            };
        }
    }
}
