/*
 * Adapts Rhino's Polyline to the curve-assistant contract using a parameter space where each
 * segment spans one unit, so parameters run from 0 to SegmentCount and vertex i sits at parameter
 * i. Division, trimming, splitting, evaluation and length lookups all pass parameters to Polyline
 * methods in that space, and ConvertToNurbsCurve resets the NURBS domain so converted curves agree
 * with GetDomain. Edits that change vertices, such as FlipDirection and positive Extend, duplicate
 * the polyline first so the caller's instance is left as it was. Curvature, inflection and
 * higher-derivative queries return zero or empty results, because every segment is straight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Grasshopper2.Maths;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;

namespace Grasshopper2.Types.Assistants
{
    public sealed class PolylineCurveAssistant : Types.Assistant.CurveAssistant<Polyline>
    {
        #region methods

        public override NurbsCurve ConvertToNurbsCurve(Polyline instance)
        {
            NurbsCurve nurbsCurve = instance.ToNurbsCurve();

            // The domain is set explicitly to 0..SegmentCount, so the parameter space matches
            // GetDomain.
            nurbsCurve.Domain = new Interval(0, instance.SegmentCount);

            return nurbsCurve;
        }

        public override Curve ConvertToRhinoCurve(Polyline instance)
        {
            return new PolylineCurve(instance);
        }

        /// <summary>
        /// Deviation and angle are ignored: the input is already a polyline, so the same instance
        /// is returned without copying.
        /// </summary>
        public override Polyline ConvertToPolyline(Polyline instance, double deviation, double angle)
        {
            return instance;
        }

        /// <summary>
        /// Each straight segment becomes one boxed Line, in vertex order.
        /// </summary>
        public override object[] Explode(Polyline instance)
        {
            return instance.GetSegments().Convert(s => (object)s);
        }

        /// <summary>
        /// A polyline has no nested sub-curves, so recursive explosion gives the same segments as a
        /// single explode.
        /// </summary>
        public override object[] ExplodeRecursive(Polyline instance)
        {
            return Explode(instance);
        }

        /// <summary>
        /// This and the two division methods below drop the points output and return only the
        /// parameters, which lie in the 0..SegmentCount space.
        /// </summary>
        public override double[] DivideByCount(Polyline instance, int count)
        {
            instance.DivideByCount(count, out double[] ts, out _);
            return ts;
        }

        public override double[] DivideByLength(Polyline instance, double length)
        {
            instance.DivideByLength(length, out double[] ts, out _);
            return ts;
        }

        public override double[] DivideByDistance(Polyline instance, double distance)
        {
            instance.DivideByDistance(distance, out double[] ts, out _);
            return ts;
        }

        public override double[] IntersectWith(Polyline instance, Plane plane)
        {
            return instance.IntersectionParameters(plane).ToArray();
        }
        #endregion

        /// <summary>
        /// Duplicate comes first because Reverse reorders the vertex list in place; without it the
        /// caller's polyline would be reversed too.
        /// </summary>
        public override object FlipDirection(Polyline instance)
        {
            instance = instance.Duplicate();
            instance.Reverse();
            return instance;
        }

        #region split & extend, stitch & weld

        public override object Trim(Polyline instance, Interval domain)
        {
            return TrimPolyline(instance, domain);
        }

        /// <summary>
        /// Both ends are clamped to [0, SegmentCount] before use, e.g. with 4 segments the domain
        /// (-1, 2.5) becomes (0, 2.5). A reversed interval (T0 &gt; T1) is not an error: on a
        /// closed polyline it selects the piece that wraps across the seam, and on an open one it
        /// selects the same stretch read backwards.
        /// </summary>
        internal static Polyline TrimPolyline(Polyline instance, Interval domain)
        {
            int n = instance.SegmentCount;
            double t0 = Math.Min(Math.Max(domain.T0, 0), n);
            double t1 = Math.Min(Math.Max(domain.T1, 0), n);

            if (t0 <= t1)
            {
                return new Polyline(instance.Trim(t0, t1));
            }

            // Wrapping case, e.g. 4 segments and domain (3, 1): the left piece covers 3..4 and the
            // right piece covers 0..1, giving a path that runs through the seam.
            if (instance.IsClosed)
            {
                Point3d[] left = instance.Trim(t0, n);
                Point3d[] right = instance.Trim(0, t1);
                var result = new Polyline(left);
                // Starting at 1 skips right[0], which duplicates the seam point already ending the
                // left piece, because a closed polyline's last vertex equals its first.
                for (int i = 1; i < right.Length; i++)
                {
                    result.Add(right[i]);
                }

                return result;
            }
            else
            {
                // The open case takes t1..t0 in natural order and then adds the points in reverse,
                // so the result starts at t0 as the reversed domain asks.
                Point3d[] pts = instance.Trim(t1, t0);
                var poly = new Polyline();
                for (int i = pts.Length - 1; i >= 0; i--)
                {
                    poly.Add(pts[i]);
                }
                return poly;
            }
        }

        /// <summary>
        /// A parameter at or beyond an end gives null on that side and the whole, uncopied instance
        /// on the other. Otherwise, e.g. 3 segments split at 1.5, below covers 0..1.5 and above
        /// covers 1.5..3, sharing the split point.
        /// </summary>
        public override void Split(Polyline instance, double parameter, out object below, out object above)
        {
            if (parameter <= 0)
            {
                below = null;
                above = instance;
            }
            else if (parameter >= instance.SegmentCount)
            {
                below = instance;
                above = null;
            }
            else
            {
                below = new Polyline(instance.Trim(0, parameter));
                above = new Polyline(instance.Trim(parameter, instance.SegmentCount));
            }
        }

        /// <summary>
        /// Each call deals with one case and then recurses with that side set to
        /// CurveExtension.Zero. Positive lengths are handled first (start, then end), then negative
        /// ones, so a call that lengthens the start and shortens the end does both across two
        /// calls. A positive length moves the end vertex along its segment's tangent, which
        /// lengthens that segment instead of adding a new one.
        /// </summary>
        public override object Extend(Polyline instance, CurveExtension start, CurveExtension end)
        {
            if (start.Length > 0)
            {
                instance = instance.Duplicate();
                Vector3d dir = instance.TangentAt(0);
                // Subtracting the start tangent moves the first vertex backwards, away from the
                // second vertex.
                instance[0] -= dir * start.Length;
                
                return Extend(instance,CurveExtension.Zero, end);
            }
            if (end.Length > 0)
            {
                instance = instance.Duplicate();
                int n = instance.SegmentCount;
                Vector3d dir = instance.TangentAt(n);
                instance[n] += dir * end.Length;
                return Extend(instance, start, CurveExtension.Zero);
            }
            if (start.Length < 0)
            {
                // Shortening the start cuts off the first -start.Length units of arc length by
                // trimming from that parameter to the end.
                ParameterAtLength(instance, -start.Length, out double t);
                instance = instance.Trim(new Interval(t, instance.SegmentCount));
                return Extend(instance, CurveExtension.Zero, end);
            }
            if (end.Length < 0)
            {
                // The cut is measured from the start, e.g. total length 10 with end.Length -2
                // trims at length 8.
                ParameterAtLength(instance, instance.Length + end.Length, out double t);
                return instance.Trim(new Interval(0, t));
            }
            else
            {
                return instance;
            }
        }
        #endregion

        #region attributes

        /// <summary>
        /// A NaN deviation, from an empty polyline or a failed fit, compares false against the
        /// tolerance, so such polylines are not linear.
        /// </summary>
        public override bool IsLinear(Polyline instance, double tolerance)
        {
            IsLinear(instance, out _, out double deviation);
            return deviation <= tolerance;
        }

        /// <summary>
        /// A single vertex gives a zero-length line at that point with zero deviation.
        /// </summary>
        public override void IsLinear(Polyline instance, out Line line, out double deviation)
        {
            switch (instance.Count)
            {
                case 0:
                    line = Line.Unset;
                    deviation = double.NaN;
                    break;
                case 1:
                    line = new Line(instance[0], instance[0]);
                    deviation = 0;
                    break;
                default:
                    if (!Line.TryFitLineToPoints(instance, out line))
                    {
                        line = Line.Unset;
                        deviation = double.NaN;
                    }
                    else
                    {
                        deviation = 0;
                        for (int i = 0; i < instance.Count; i++)
                        {
                            // Passing false measures to the infinite fitted line, not just its
                            // finite segment, so vertices beyond the fitted line's ends are not
                            // penalised.
                            deviation = Math.Max(deviation, line.DistanceTo(instance[i], false));
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// As with IsLinear, a NaN deviation makes this return false.
        /// </summary>
        public override bool IsPlanar(Polyline instance, double tolerance)
        {
            IsPlanar(instance, out _, out double deviation);
            return deviation <= tolerance;
        }

        public override void IsPlanar(Polyline instance, out Plane plane, out double deviation)
        {
            switch (instance.Count)
            {
                case 0:
                    plane = Plane.Unset;
                    deviation = double.NaN;
                    break;
                case 1:
                    // A lone vertex gets a world-XY-aligned plane through it, which is exact by
                    // definition.
                    plane = new Plane(instance[0], Vector3d.XAxis, Vector3d.YAxis);
                    deviation = 0;
                    break;
                default:
                    switch (Plane.FitPlaneToPoints(instance, out plane))
                    {
                        case PlaneFitResult.Success:
                        // An inaccurate fit is still accepted; the measured deviation then shows
                        // how far off the plane really is.
                        case PlaneFitResult.Inaccurate:
                            deviation = 0;
                            for (int i = 0; i < instance.Count; i++)
                            {
                                // DistanceTo is signed, so the absolute value is taken to find the
                                // worst vertex on either side.
                                deviation = Math.Max(deviation, Math.Abs(plane.DistanceTo(instance[i])));
                            } 

                            break;
                        default:
                            plane = Plane.Unset;
                            deviation = double.NaN;
                            break;
                    }

                    break;
            }
        }

        public override bool IsClosed(Polyline instance)
        {
            return instance.IsClosed;
        }

        public override bool IsPeriodic(Polyline instance)
        {
            return false;
        }
        #endregion

        #region data

        public override Interval GetDomain(Polyline instance)
        {
            return new Interval(0, instance.SegmentCount);
        }

        /// <summary>
        /// Only the native 0..SegmentCount domain can be kept on a Polyline, so any other domain
        /// converts the result to a PolylineCurve that carries it. The comparison is exact, so
        /// values that differ only slightly from 0 or SegmentCount still convert.
        /// </summary>
        public override object SetDomain(Polyline instance, Interval domain)
        {
            if (domain.T0.Equals(0) && domain.T1.Equals(instance.SegmentCount))
            {
                return instance;
            }
            else
            {
                return new PolylineCurve(instance) { Domain = domain };
            }
        }

        /// <summary>
        /// Spans are unit intervals starting at integer parameters, one per segment under this
        /// parameterisation, e.g. [0,1], [1,2], [2,3] for three segments.
        /// </summary>
        public override Interval[] GetSpans(Polyline instance)
        {
            return 0.ArrayTo(instance.SegmentCount).Convert(t => new Interval(t, t+1));
        }

        public override double FindClosestParameter(Polyline instance, Point3d point)
        {
            return instance.ClosestParameter(point);
        }

        /// <summary>
        /// Distance to a point is convex along each straight segment, so the furthest point is
        /// always a vertex and only vertices are tested. Squared distance keeps the same ordering
        /// without a square root, and the winning vertex index is also its parameter.
        /// </summary>
        public override double FindFurthestParameter(Polyline instance, Point3d point)
        {
            var search = new MaximumSearch<int>();
            for (int i = 0; i < instance.Count; i++)
            {
                Point3d t = instance[i];
                search.Consider(t.DistanceToSquared(point), i);
            }

            return search.Instance;
        }

        /// <summary>
        /// Vertices are ranked by signed distance from the plane, and the outputs receive the
        /// indices, i.e. parameters, of the lowest and highest vertices rather than the distances
        /// themselves.
        /// </summary>
        public override void FindPositionExtremes(Polyline instance, Plane plane, out double minimum, out double maximum)
        {
            var searchMin = new MinimumSearch<int>();
            var searchMax = new MaximumSearch<int>();

            for (int i = 0; i < instance.Count; i++)
            {
                double d = plane.DistanceTo(instance[i]);
                searchMin.Consider(d, i);
                searchMax.Consider(d, i);
            }

            minimum = searchMin.Instance;
            maximum = searchMax.Instance;
        }

        /// <summary>
        /// Straight segments have no curvature, so both extremes are zero.
        /// </summary>
        public override void FindCurvatureExtremes(Polyline instance, out double minimum, out double maximum)
        {
            minimum = 0;
            maximum = 0;
        }

        public override double[] FindInflections(Polyline instance)
        {
            return Array.Empty<double>();
        }

        public override void GetEndPoints(Polyline instance, out Point3d start, out Point3d end)
        {
            start = instance[0];
            end = instance.Last;
        }

        /// <summary>
        /// The end tangent is taken at SegmentCount - 0.1, inside the last segment (e.g. 2.9 for 3
        /// segments), so it reads that segment's direction instead of a value at the end vertex.
        /// </summary>
        public override void GetEndTangents(Polyline instance, out Vector3d start, out Vector3d end)
        {
            start = instance.TangentAt(0);
            end = instance.TangentAt(instance.SegmentCount - 0.1);
        }
        public override BoundingBox BoundingBox(Polyline instance)
        {
            return instance.BoundingBox;
        }
        #endregion

        #region evaluation

        public override Point3d EvaluatePosition(Polyline instance, double parameter)
        {
            return instance.PointAt(parameter);
        }

        public override Vector3d EvaluateTangent(Polyline instance, double parameter, CurveEvaluationSide side)
        {
            return instance.TangentAt(parameter, side);
        }

        /// <summary>
        /// Curvature is the zero vector at any parameter, since segments are straight.
        /// </summary>
        public override Vector3d EvaluateCurvature(Polyline instance, double parameter, CurveEvaluationSide side)
        {
            return new Vector3d();
        }

        /// <summary>
        /// The tangent on the requested side serves as the plane normal, giving a plane square to
        /// the curve at that point.
        /// </summary>
        public override Plane EvaluatePerpendicular(Polyline instance, double parameter, CurveEvaluationSide side)
        {
            Vector3d normal = EvaluateTangent(instance, parameter, side);
            return new Plane(instance.PointAt(parameter), normal);
        }

        /// <summary>
        /// The array holds count + 1 vectors: index 0 is the position as a vector, index 1 (when
        /// asked for) is SpanAt for the segment on the requested side, and higher entries keep
        /// their zero default because straight segments have no higher derivatives.
        /// </summary>
        public override Vector3d[] EvaluateDerivatives(Polyline instance, double parameter, CurveEvaluationSide side, int count)
        {
            var result = new Vector3d[count + 1];
            result[0] = new Vector3d(EvaluatePosition(instance, parameter));
            if (count >= 1)
            {
                result[1] = instance.SpanAt(parameter, side);
            }

            return result;
        }
        #endregion

        #region length

        public override double GetLength(Polyline instance)
        {
            return instance.Length;
        }

        public override bool LengthAtParameter(Polyline instance, double parameter, out double length)
        {
            length = instance.LengthAtParameter(parameter);
            // NaN is the failure signal from LengthAtParameter.
            return !double.IsNaN(length);
        }

        /// <summary>
        /// FitToLength may adjust length by reference against the curve length; if it rejects it
        /// the result is NaN and false. A length equal to the full length is answered directly with
        /// SegmentCount, so the end of the curve maps to its exact end parameter.
        /// </summary>
        public override bool ParameterAtLength(Polyline instance, double length, out double parameter)
        {
            double curveLength = instance.Length;
            if (!FitToLength(ref length, curveLength))
            {
                parameter = double.NaN;
                return false;
            }

            if (length.Equals(curveLength))
            {
                parameter = instance.SegmentCount;
                return true;
            }
            
            parameter = instance.ParameterAtLength(length);
            return !double.IsNaN(parameter);
        }
        #endregion

        #region analysis


        /// <summary>
        /// Interior vertices where the direction turns by more than 0.01 radians are reported as G1
        /// breaks. Open polylines also get G0 entries at both end vertices. Closed ones instead
        /// have the seam vertex 0 checked like an interior corner, e.g. a closed square of 5 points
        /// gives G1 entries at 0, 1, 2 and 3.
        /// </summary>
        public override Discontinuity[] FindDiscontinuities(Polyline instance, DiscontinuityLevel order)
        {
            var discontinuities = new List<Discontinuity>(instance.Count);

            void Consider(int p, int n, int nn)
            {
                Vector3d ab = instance[n] - instance[p];
                Vector3d bc = instance[nn] - instance[n];
                if (Vector3d.VectorAngle(ab, bc) > 0.01)
                {
                    discontinuities.Add(new Discontinuity(n, DiscontinuityLevel.G1_Tangency));
                }
            }

            int s = instance.Count - 1;
            if (instance.IsClosed)
            {
                // For a closed polyline the vertex at s equals vertex 0, so s - 1 to 0 is the last
                // segment coming into the seam.
                Consider(s - 1, 0, 1);
            }
            else
            {
                discontinuities.Add(new Discontinuity(0, DiscontinuityLevel.G0_Position));
            }

            for (int i = 1; i < s; i++)
            {
                Consider(i - 1, i, i + 1);
            }

            if (!instance.IsClosed)
            {
                discontinuities.Add(new Discontinuity(s, DiscontinuityLevel.G0_Position));
            }

            return discontinuities.ToArray();
        }
        #endregion
    }
}
