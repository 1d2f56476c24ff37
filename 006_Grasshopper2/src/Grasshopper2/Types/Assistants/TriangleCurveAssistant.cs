using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Types.Assistant;

namespace Grasshopper2.Types.Assistants
{
    /// <summary>
    /// A triangle acts as a closed polyline A-B-C-A with domain 0 to 3, and each edge spans one
    /// unit of parameter.
    /// </summary>
    public sealed class TriangleCurveAssistant : CurveAssistant<Shapes.Triangle>
    {
        /// <summary>
        /// Morphs instance to a <see cref="NurbsCurve"/>.
        /// </summary>
        /// <param name="instance">Instance to convert.</param>
        /// <returns><see cref="NurbsCurve"/> that matches the original instance.</returns>
        public override NurbsCurve ConvertToNurbsCurve(Shapes.Triangle instance)
          => instance.ToPolyline().ToNurbsCurve();

        /// <summary>
        /// Morphs instance to a <see cref="Rhino.Geometry.Curve"/>.
        /// </summary>
        /// <param name="instance">Instance to convert.</param>
        /// <returns><see cref="NurbsCurve"/> that matches the original instance.</returns>
        public override Rhino.Geometry.Curve ConvertToRhinoCurve(Shapes.Triangle instance)
          => new PolylineCurve(instance.ToPolyline());

        /// <summary>
        /// Morphs instance to a <see cref="Rhino.Geometry.Polyline"/>.
        /// </summary>
        /// <param name="instance">Instance to convert.</param>
        /// <param name="deviation">Maximum deviation to use.</param>
        /// <param name="angle">Maximum angle to use.</param>
        /// <returns><see cref="Rhino.Geometry.Polyline"/> that matches the original instance.</returns>
        public override Rhino.Geometry.Polyline ConvertToPolyline(Shapes.Triangle instance, double deviation, double angle)
          => instance.ToPolyline();

        /// <summary>
        /// A is repeated at the end so the four points close the loop and the parameters match the
        /// 0 to 3 domain.
        /// </summary>
        private static Point3d[] AsArray(Shapes.Triangle instance)
        {
            return new Point3d[]
            {
        instance.A,
        instance.B,
        instance.C,
        instance.A
            };
        }

        /// <summary>
        /// Explodes an instance into separate sub-curves.
        /// </summary>
        /// <param name="instance">Curve instance to explode.</param>
        /// <returns>Curve segments that are the result of the action.</returns>
        /// <exception cref="InvalidOperationException">This instance does not have multiple segments.</exception>
        public override object[] Explode(Shapes.Triangle instance)
        {
            // The segments run AB, BC, CA, matching spans 0-1, 1-2 and 2-3.
            return new object[] { instance.AB, instance.BC, instance.CA };
        }

        /// <summary>
        /// Explodes an instance into separate sub-curves, subdividing each individual segments until they are linear.
        /// </summary>
        /// <param name="instance">Curve instance to explode.</param>
        /// <returns>Curve segments that are the result of the action.</returns>
        /// <exception cref="InvalidOperationException">This instance does not have multiple segments.</exception>
        public override object[] ExplodeRecursive(Shapes.Triangle instance)
        {
            // The edges are already straight lines, so there is nothing further to subdivide.
            return Explode(instance);
        }

        /// <summary>
        /// Splits a curve instance into a set number of evenly spaced segments, and returns the parameters.
        /// </summary>
        /// <param name="instance">Instance to split.</param>
        /// <param name="count">Number of segments to generate.</param>
        /// <returns>Array of numbers between 0.0 and 1.0 that describe the position of the knots on the curve.</returns>
        /// <exception cref="ArgumentException">Number of segments must be strictly positive.</exception>
        public override double[] DivideByCount(Shapes.Triangle instance, int count)
        {
            // The closed point array is used so that the parameters stay in the triangle's 0 to 3
            // domain.
            AsArray(instance).DivideByCount(count, out double[] parameters, out _);
            return parameters;
        }

        /// <summary>
        /// Splits a curve instance into segments of fixed length, and returns the parameters.
        /// </summary>
        /// <param name="instance">Instance to split.</param>
        /// <param name="length">Desired segment length.</param>
        /// <returns>Array of numbers between 0.0 and 1.0 that describe the position of the knots on the curve.</returns>
        /// <exception cref="ArgumentException">Segment length must be strictly positive.</exception>
        public override double[] DivideByLength(Shapes.Triangle instance, double length)
        {
            return instance.ToPolyline().ToPolylineCurve().DivideByLength(length, true);
        }

        /// <summary>
        /// Splits a curve instance into a number of segments with a similar length, and returns the parameters.
        /// </summary>
        /// <param name="instance">Instance to split.</param>
        /// <param name="distance">Desired segment distance.</param>
        /// <returns>Array of numbers between 0.0 and 1.0 that describe the position of the knots on the curve.</returns>
        /// <exception cref="ArgumentException">Segment distance must be strictly positive.</exception>
        public override double[] DivideByDistance(Shapes.Triangle instance, double distance)
        {
            // This check is done here so the error is raised before any conversion or assistant
            // lookup.
            if (distance <= 0.0)
                throw new ArgumentException("Distance must be strictly positive.");

            var polyline = instance.ToPolyline();
            return TypeAssistantServer.FindCurveAssistantByType(typeof(Polyline))
                                      .DivideByDistance(polyline, distance);
        }

        /// <summary>
        /// Intersects curve instance with another geometric identity.
        /// </summary>
        /// <param name="instance">Instance to split.</param>
        /// <param name="plane">Intersector.</param>
        /// <returns>Array of numbers between 0.0 and 1.0 that describe the position of the knots on the original curve.</returns>
        public override double[] IntersectWith(Shapes.Triangle instance, Plane plane)
        {
            IEnumerable<double> Enumerator()
            {
                // Each edge is intersected over its own parameter range, so hits come back
                // directly in triangle parameters: AB covers 0-1, BC 1-2 and CA 2-3.
                if (plane.IntersectWithLine(new Line(instance.A, instance.B), 0, 1, out double abParam))
                    yield return abParam;

                // A hit exactly at vertex B is reported by both AB and BC; this comparison keeps
                // only one copy.
                if (plane.IntersectWithLine(new Line(instance.B, instance.C), 1, 2, out double bcParam)
                    && bcParam != abParam)
                    yield return bcParam;

                // A hit at C duplicates BC's end, and a hit at 3 is the same point as 0 at A, so
                // both are dropped here.
                if (plane.IntersectWithLine(new Line(instance.C, instance.A), 2, 3, out double caParam)
                    && caParam != bcParam && caParam != 3 && !double.IsNaN(caParam))
                    yield return caParam;
            }

            return Enumerator().ToArray();
        }

        /// <summary>
        /// Reverses the path of an instance.
        /// </summary>
        /// <param name="instance">Instance to reverse.</param>
        /// <returns>Reversed instance.</returns>
        public override object FlipDirection(Shapes.Triangle instance)
        {
            // Keeping A first and swapping B and C reverses the loop while keeping the same start
            // and end point.
            return new Shapes.Triangle(instance.A, instance.C, instance.B);
        }

        /// <summary>
        /// Truncates an instance at the specified domain values.
        /// </summary>
        /// <param name="instance">Instance to truncate.</param>
        /// <param name="domain">Curve domain.</param>
        /// <returns>Some curve.</returns>
        public override object Trim(Shapes.Triangle instance, Interval domain)
        {
            // The closed four-point array is used so that the domain values map onto the
            // triangle's 0 to 3 parameters.
            var polyline = new Polyline(AsArray(instance));
            return PolylineCurveAssistant.TrimPolyline(polyline, domain);
        }

        /// <summary>
        /// Splits an instance at the specified parameter value.
        /// </summary>
        /// <param name="instance">Instance to split.</param>
        /// <param name="parameter">Curve parameter.</param>
        /// <param name="below">Section of curve at lower domain.</param>
        /// <param name="above">Section of curve at higher domain.</param>
        public override void Split(Shapes.Triangle instance, double parameter, out object below, out object above)
        {
            var array = AsArray(instance);
            // Both pieces are cut from the closed array, so they split the 0 to 3 domain at the
            // given parameter.
            below = new Polyline(array.Trim(0, parameter));
            above = new Polyline(array.Trim(parameter, 3));
        }

        /// <summary>
        /// Extends an instance.
        /// </summary>
        /// <param name="instance">Instance to extend.</param>
        /// <param name="start">Extension to apply at the start of the curve.</param>
        /// <param name="end">Extension to apply at the end of the curve.</param>
        /// <returns>Extended curve.</returns>
        public override object Extend(Shapes.Triangle instance, CurveExtension start, CurveExtension end)
        {
            // A closed curve has no open ends, so it is returned unchanged whatever extensions are
            // asked for.
            return instance;
        }

        /// <summary>
        /// Determines if an instance is linear in shape, to a specified tolerance.
        /// </summary>
        /// <param name="instance">Instance to test.</param>
        /// <param name="tolerance">Tolerance to use in tests.</param>
        /// <returns>True if the instance can be considered linear.</returns>
        public override bool IsLinear(Shapes.Triangle instance, double tolerance)
        {
            IsLinear(instance, out Line _, out double deviation);
            return deviation <= tolerance;
        }

        /// <summary>
        /// Calculates the linear deviation of an instance.
        /// </summary>
        /// <param name="instance">Curve instance to examine.</param>
        /// <param name="line">Linear fit.</param>
        /// <param name="deviation">Deviation from linearity.</param>
        public override void IsLinear(Shapes.Triangle instance, out Line line, out double deviation)
        {
            // If no line can be fitted, deviation is NaN. A NaN compares false against any
            // tolerance, so IsLinear then reports false.
            if (!Line.TryFitLineToPoints(new[] { instance.A, instance.B, instance.C }, out line))
            {
                line = Line.Unset;
                deviation = double.NaN;
                return;
            }

            // The deviation is the largest distance from any vertex to the best-fit infinite line;
            // collinear vertices give zero.
            deviation = Maths.Max(
            line.DistanceTo(instance.A, false),
            line.DistanceTo(instance.B, false),
            line.DistanceTo(instance.C, false)
          );
        }

        /// <summary>
        /// Determines if an instance is planar, to a specified tolerance.
        /// </summary>
        /// <param name="instance">Instance to test.</param>
        /// <param name="tolerance">Tolerance to use in tests.</param>
        /// <returns>True if the instance is coplanar to sight.</returns>
        public override bool IsPlanar(Shapes.Triangle instance, double tolerance)
        {
            // Three points always lie in a plane, so every triangle is planar.
            return true;
        }

        /// <summary>
        /// Calculates the planar deviation of an instance.
        /// </summary>
        /// <param name="instance">Curve to examine.</param>
        /// <param name="plane">Curve plane.</param>
        /// <param name="deviation">Deviation from planarity.</param>
        public override void IsPlanar(Shapes.Triangle instance, out Plane plane, out double deviation)
        {
            // The circumcircle plane passes through all three vertices, so the deviation is
            // exactly zero.
            plane = instance.CircumCircle.Plane;
            deviation = 0.0;
        }

        /// <summary>
        /// Determines if an instance is closed, to a specifid tolerance.
        /// </summary>
        /// <param name="instance">Instance to examine.</param>
        /// <returns>True if the instance is closed, false otherwise.</returns>
        public override bool IsClosed(Shapes.Triangle instance)
        {
            return true;
        }
        /// <summary>
        /// Determines if an instance is periodic.
        /// </summary>
        /// <param name="instance">Instance to examine.</param>
        /// <returns>True if the instance is periodic, false otherwise.</returns>
        public override bool IsPeriodic(Shapes.Triangle instance)
        {
            return false;
        }

        /// <summary>
        /// Gets the parameter domain of an instance.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <returns>Parameter domain.</returns>
        public override Interval GetDomain(Shapes.Triangle instance)
        {
            // The domain is fixed at 0 to 3, one unit per edge, whatever the edge lengths.
            return new Interval(0.0, 3.0);
        }

        /// <summary>
        /// Change the parameter domain of an instance.
        /// </summary>
        /// <param name="instance">Instance to change.</param>
        /// <param name="domain">New parameter domain.</param>
        /// <returns>Changed instance.</returns>
        public override object SetDomain(Shapes.Triangle instance, Interval domain)
        {
            // A request for the native domain keeps the triangle type; any other domain turns it
            // into a reparameterised PolylineCurve.
            if (domain.T0 == 0.0 && domain.T1 == 3.0)
                return instance;

            return new PolylineCurve(instance.ToPolyline()) { Domain = domain };
        }
        /// <summary>
        /// Gets the parameter domains of all spans in an instance.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <returns>Parameter domain for every span.</returns>
        public override Interval[] GetSpans(Shapes.Triangle instance)
        {
            return new Interval[]
            {
        new Interval(0.0, 1.0),
        new Interval(1.0, 2.0),
        new Interval(2.0, 3.0),
            };
        }

        /// <summary>
        /// Gets the parameter of an instance which is closest to a point.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="point">Point locus.</param>
        /// <returns>Parameter of the closest point on the instance to <paramref name="point"/>.</returns>
        public override double FindClosestParameter(Shapes.Triangle instance, Point3d point)
        {
            return instance.ClosestParameterOnBoundary(point);
        }

        /// <summary>
        /// Gets the parameter of an instance which is furthest from a point.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="point">Point locus.</param>
        /// <returns>Parameter of the furthest point on the instance from <paramref name="point"/>.</returns>
        public override double FindFurthestParameter(Shapes.Triangle instance, Point3d point)
        {
            // NB: We don't want to calculate a position.
            var da = point.DistanceToSquared(instance.A);
            // Squared distances are enough here, since they order the points the same way as true
            // distances.
            var db = point.DistanceToSquared(instance.B);
            var dc = point.DistanceToSquared(instance.C);

            // On a polygon, the point furthest from any locus is always a vertex. Ties go to the
            // earlier vertex, so the result is always 0, 1 or 2.
            if (da >= db && da >= dc)
                return 0;
            if (db >= dc)
                return 1;
            return 2;
        }

        /// <summary>
        /// Gets the parameters of the local maxmimum and minimum relative
        /// to a plane using raw distance. This can be useful to calculate
        /// the highest and lowest points on a curve interactively.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="plane">Plane to use in calculations.</param>
        /// <param name="minimum">Parameter of minimum position.</param>
        /// <param name="maximum">Parameter of maximum position.</param>
        public override void FindPositionExtremes(Shapes.Triangle instance, Plane plane, out double minimum, out double maximum)
        {
            // Distance to a plane is linear along each edge, so the extremes always fall at
            // vertices, and only the three vertices are checked.
            var minSearch = new Maths.MinimumSearch<int>();
            var maxSearch = new Maths.MaximumSearch<int>();

            double dist = plane.DistanceTo(instance.A);
            minSearch.Consider(dist, 0);
            maxSearch.Consider(dist, 0);

            dist = plane.DistanceTo(instance.B);
            minSearch.Consider(dist, 1);
            maxSearch.Consider(dist, 1);

            dist = plane.DistanceTo(instance.C);
            minSearch.Consider(dist, 2);
            maxSearch.Consider(dist, 2);

            minimum = minSearch.Instance;
            maximum = maxSearch.Instance;
        }

        /// <summary>
        /// Finds the planar curvature extremes of an instance.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="minimum">Parameter of minimum curvature.</param>
        /// <param name="maximum">Parameter of maximum curvature.</param>
        public override void FindCurvatureExtremes(Shapes.Triangle instance, out double minimum, out double maximum)
        {
            // Straight edges have zero curvature everywhere, so no parameter is preferred.
            minimum = 0.0;
            maximum = 0.0;
        }

        /// <summary>
        /// Finds the planar curvature inflections of an instance.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <returns>Array of parameters for all the inflection points on the instance.</returns>
        public override double[] FindInflections(Shapes.Triangle instance)
        {
            return new double[0];
        }

        /// <summary>
        /// Extracts the the end point of an instance.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="start">Position at start.</param>
        /// <param name="end">Position at end.</param>
        public override void GetEndPoints(Shapes.Triangle instance, out Point3d start, out Point3d end)
        {
            // The curve is closed, so it starts and ends at A.
            start = instance.A;
            end = start;
        }

        /// <summary>
        /// Queries the end tangents of the specific curve kind.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="start">Tangent at start.</param>
        /// <param name="end">Tangent at end.</param>
        public override void GetEndTangents(Shapes.Triangle instance, out Vector3d start, out Vector3d end)
        {
            // At the start the curve leaves along AB, and at the end it arrives along CA, so the
            // end tangent is C to A.
            start = (instance.B - instance.A);
            end = (instance.A - instance.C);
            start.Unitize();
            end.Unitize();
        }

        /// <summary>
        /// Computes the limits for a given instance.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <returns>Bounding box.</returns>
        public override BoundingBox BoundingBox(Shapes.Triangle instance)
        {
            return instance.BoundingBox;
        }

        /// <summary>
        /// Queries an instance for its position.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="parameter">Evaluation parameter.</param>
        /// <returns>Position.</returns>
        public override Point3d EvaluatePosition(Shapes.Triangle instance, double parameter)
        {
            return instance.PointAlongBoundary(parameter);
        }

        /// <summary>
        /// Queries an instance for its tangent vector.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="parameter">Evaluation parameter.</param>
        /// <param name="side">Evaluation direction.</param>
        /// <returns>Tangent.</returns>
        public override Vector3d EvaluateTangent(Shapes.Triangle instance, double parameter, CurveEvaluationSide side)
        {
            Vector3d Unit(Point3d from, Point3d to)
            {
                var v = from - to;
                v.Unitize();
                return v;
            }

            // Parameters are wrapped into 0 to 3 first, so 3 is treated like 0 and values outside
            // the domain fold back in.
            parameter = Maths.Wrap(parameter, 0.0, 3.0);

            // At vertices the tangent is one-sided: Below uses the incoming edge and any other
            // side uses the outgoing edge.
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

            // Inside a span, the tangent is the unit direction of that span's edge.
            if (parameter < 1.0)
                return Unit(instance.B, instance.A);

            if (parameter < 2.0)
                return Unit(instance.C, instance.B);

            return Unit(instance.A, instance.C);
        }

        /// <summary>
        /// Queries an instance for its curvature vector.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="parameter">Evaluation parameter.</param>
        /// <param name="side">Evaluation direction.</param>
        /// <returns>Curvature.</returns>
        public override Vector3d EvaluateCurvature(Shapes.Triangle instance, double parameter, CurveEvaluationSide side)
        {
            return Vector3d.Zero;
        }

        /// <summary>
        /// Queries an instance for its full perpendicular frame.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="parameter">Evaluation parameter.</param>
        /// <param name="side">Evaluation direction.</param>
        /// <returns>A plane whose position is defined over the curve parameter, with the Z axis as tangent.</returns>
        public override Plane EvaluatePerpendicular(Shapes.Triangle instance, double parameter, CurveEvaluationSide side)
        {
            // The tangent becomes the plane's normal, so the frame's Z axis follows the curve.
            return new Plane(instance.PointAlongBoundary(parameter), EvaluateTangent(instance, parameter, side));
        }

        /// <summary>
        /// Queries an instance for its positional derivative vectors.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="parameter">Evaluation parameter.</param>
        /// <param name="side">Evaluation direction.</param>
        /// <param name="count">Number of derivatives to calculate.</param>
        /// <returns>Results from index [0] to [<paramref name="count"/>].</returns>
        public override Vector3d[] EvaluateDerivatives(Shapes.Triangle instance, double parameter, CurveEvaluationSide side, int count)
        {
            // count must not be negative, or the array size is invalid. Derivatives above the
            // first stay zero, since edges are straight.
            var d = new Vector3d[count + 1];
            d[0] = new Vector3d(instance.PointAlongBoundary(parameter));

            if (count >= 1)
            {
                double param = Maths.Wrap(parameter, 0, 3);
                int index = (int)Math.Floor(param);
                // At a vertex, Below steps back to the previous edge. For example, at parameter 0
                // the index becomes 2, the CA edge.
                if (param.IsInteger32() && side == CurveEvaluationSide.Below)
                    index = (index + 2) % 3;

                var p0 = instance.PointAlongBoundary(index);
                var p1 = instance.PointAlongBoundary(index + 1);

                // The first derivative is the whole edge vector, which is the rate of change per
                // unit of parameter on a one-unit span.
                d[1] = p1 - p0;
            }

            return d;
        }

        /// <summary>
        /// Gets the exact length of an instance.
        /// </summary>
        /// <param name="instance">Curve to query.</param>
        /// <returns>Curve length.</returns>
        public override double GetLength(Shapes.Triangle instance)
        {
            return instance.Perimeter;
        }

        /// <summary>
        /// Calculates the length of a sub-segment of an instance, by specifying a parameter range.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="parameter">End parameter.</param>
        /// <param name="length">Length of subsegment.</param>
        /// <returns>True if the length was calculated, false otherwise.</returns>
        public override bool LengthAtParameter(Shapes.Triangle instance, double parameter, out double length)
        {
            length = AsArray(instance).LengthAtParameter(parameter);
            return !double.IsNaN(length);
        }

        /// <summary>
        /// Calculates the curve parameter at a given length.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="length">Length on the curve.</param>
        /// <param name="parameter">Parameter on the curve.</param>
        /// <returns>True if the calculation succeeded, false otherwise.</returns>
        public override bool ParameterAtLength(Shapes.Triangle instance, double length, out double parameter)
        {
            double instanceLength = instance.Perimeter;
            if (!FitToLength(ref length, instanceLength))
            {
                parameter = double.NaN;
                return false;
            }

            // The exact full perimeter maps straight to the domain end, 3, instead of wrapping to
            // 0 on the closed polyline.
            if (length.Equals(instanceLength))
            {
                parameter = GetDomain(instance).T1;
                return true;
            }

            parameter = instance.ToPolyline().ParameterAtLength(length);
            return !double.IsNaN(parameter);
        }

        /// <summary>
        /// Finds the continuity discontinuities in an instance.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="order">Continuity order to find. (Eg: a value of <see cref="DiscontinuityLevel.G2_Curvature"/>
        /// will find G0, G1, and G2 discontinuities.)</param>
        /// <returns>Array of all discontinuities in that instance.</returns>
        public override Discontinuity[] FindDiscontinuities(Shapes.Triangle instance, DiscontinuityLevel order)
        {
            // Every vertex is a tangency break, whatever order is asked for, because the edges
            // meet at corners.
            return new Discontinuity[]
            {
        new Discontinuity(0.0, DiscontinuityLevel.G1_Tangency),
        new Discontinuity(1.0, DiscontinuityLevel.G1_Tangency),
        new Discontinuity(2.0, DiscontinuityLevel.G1_Tangency),
            };
        }
    }
}
