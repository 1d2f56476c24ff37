using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using System;
using System.Linq;
using static Rhino.RhinoMath;

namespace CurveComponents.Freeform
{
    /// <summary>Fillet a curve at a single locus.</summary>
    [IoId("00000000-c738-473f-8c25-d76bcc225f32")]
    [Author("ObleDor")]
    // ReSharper disable once UnusedType.Global
    public sealed class FilletCurve : Component
    {
        /// <summary>Initialises a new instance of this component.</summary>
        public FilletCurve()
            : base(new Nomen("Fillet Curve", "Fillet a curve at a single locus.", "Curve", "Freeform", 2, Rank.Obscure))
        { }

        /// <summary>Deserialisation constructor.</summary>
        /// <param name="reader">Deserialisation reader.</param>
        public FilletCurve(IReader reader)
            : base(reader)
        { }

        /// <inheritdoc />
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Curve", "Cr", "Curve to fillet.")
                .Set(new Rectangle3d(Plane.WorldXY, new Interval(-2, 2), new Interval(-1, 1)));
            inputs.AddCurveLocus("Locus", "Lc", "Curve locus for fillet.")
                .Set(CurveLocus.FromParameter(0));
            // The radius is a field, so it can vary with the position of the fillet point on the
            // curve.
            inputs.AddField("Radius", "Rd", "Fillet radius.", new UiNumber(2, 1, (decimal)0.1, 100));
        }

        /// <inheritdoc />
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddArc("Fillet", "Ar", "Fillet arc.");
            outputs.AddCurve("Curve", "Fa", "Filleted curve.");
            outputs.AddCurve("Alternate", "Fb", "Alternate fillet solution.");

            ((IDocumentObject)outputs[2]).Display = ObjectDisplay.Hidden;
        }

        /// <inheritdoc />
        protected override void Process(IDataAccess access)
        {
            access.GetItemWithCurveAssistant(0, out var data, out var assistant);
            access.GetItem(1, out CurveLocus locus);
            access.GetItem(2, out Field rField);

            // Rhino curves are used directly; other curve types go through the assistant.
            var curve = data as Curve;
            if (curve is null)
            {
                curve = assistant.ConvertToRhinoCurve(data);
                if (curve is null)
                {
                    access.AddError("Invalid Curve", "Curve could not be converted into a Rhino compliant curve.");
                    return;
                }
            }

            double t;
            try
            {
                // Any locus failure surfaces as a component error with the exception message.
                t = ResolveLocus(locus, data, assistant, curve);
            }
            catch (Exception e)
            {
                access.AddError("Invalid Locus", e.Message);
                return;
            }

            // When the input is itself a Rhino curve it is duplicated so that trimming never
            // touches the input data.
            if (ReferenceEquals(curve, data)) curve = curve.DuplicateCurve();
            // Radius is sampled at the locus point and its sign is dropped; a near-zero radius
            // passes the curve through unchanged.
            var length = Math.Abs(rField.ScalarAt(curve.PointAt(t)));
            if (length < 1e-12)
            {
                access.SetItem(1, data);
                return;
            }
            if (!Fillet(curve, t, length, out var result, out var alt))
            {
                access.AddError("Fillet Failure", "Fillet operation on curve failed.");
                // On failure the unfilleted curve is still emitted alongside the error.
                access.SetItem(1, data);
                return;
            }

            access.SetItem(0, result.FilletArc);
            access.SetItem(1, result.ToCurve());
            access.SetItem(2, alt.ToCurve());
        }


        /// <summary>
        /// Resolves the input curve locus into a parameter.
        /// </summary>
        /// <param name="locus">Locus input to resolve.</param>
        /// <param name="source">
        /// Original locus geometry context used to calculate a point location. If this is the same as the target
        /// value (reference equals) then it is assumed that the locus is already within the target value evaluation
        /// space.</param>
        /// <param name="assistant">
        /// Curve assistant to facilitate conversions. Used if context source and target are not the same.
        /// </param>
        /// <param name="target">Rhino curve representation of the target evaluation space.</param>
        /// <returns>A resolved parameter on the target curve.</returns>
        /// <exception cref="MessageException">If curve evaluation fails for some reason.</exception>
        public static double ResolveLocus(
            CurveLocus locus,
            object source,
            ICurveAssistant assistant,
            Curve target)
        {
            // Each kind becomes a parameter on the target curve; failure throws MessageException
            // instead of returning a sentinel.
            switch (locus.Kind)
            {
                case CurveLocusKind.Length:
                    return target.LengthParameter((double)locus.Value, out var t)
                        ? t
                        : throw new MessageException("Locus Failure",
                            "Curve parameter at given length could not be evaluated.");
                case CurveLocusKind.Ratio:
                    // Ratio is scaled by total length, e.g. 0.25 on a 12-unit curve resolves the
                    // parameter at length 3.
                    return target.LengthParameter((double)locus.Value * target.GetLength(), out t)
                        ? t
                        : throw new MessageException("Locus Failure",
                            "Curve parameter at given ratio could not be evaluated.");
                case CurveLocusKind.Point:
                    return target.ClosestPoint((Point3d)locus.Value, out t)
                        ? t
                        : throw new MessageException("Locus Failure",
                            "Curve parameter closest to given point could not be evaluated.");
                case CurveLocusKind.Parameter:
                    // A parameter only carries over unchanged when source and target are the same
                    // object; otherwise it is mapped through the point it evaluates to on the
                    // source.
                    if (ReferenceEquals(source, target)) return (double)locus.Value;
                    var pt = assistant.EvaluatePosition(source, (double)locus.Value);
                    return target.ClosestPoint(pt, out t)
                        ? t
                        : throw new MessageException("Locus Failure",
                            "Curve parameter closest to implied locus could not be evaluated.");
                default:
                    throw new MessageException("Locus Failure", "Unrecognised locus type.");
            }
        }

        /// <summary>Finds the fillet points along a curve based on a parameter and radius value.</summary>
        /// <remarks>The following process occurs on input:
        /// <list type="number">
        ///     <item>
        ///     The fillet operation tries to resolve the target parameter to the local _minimum_ bounding
        ///     parameters, e.g. not- guaranteed to find the global min.</item>
        ///     <item>Failing that, fillet points are searched for at increasing or decreasing distances on either
        ///     side of the target parameter.</item>
        /// </list></remarks>
        /// <param name="curve">Curve to perform fillet upon.</param>
        /// <param name="t">Target parameter to find the nearest fillet points to.</param>
        /// <param name="radius">Fillet radius.</param>
        /// <param name="t0">
        /// Output lower fillet point. Will be equal to <paramref name="t"/> if a valid result could not be found.
        /// </param>
        /// <param name="t1">
        /// Output upper fillet point. Will be equal to <paramref name="t"/> if a valid result could not be found.
        /// </param>
        /// <returns>True if a valid result was found, otherwise false.</returns>
        public static bool FilletPoints(Curve curve, double t, double radius, out double t0, out double t1)
        {
            // A result is valid only if the two fillet points straddle t, in either order.
            bool IsValid(double k0, double k1)
                => (k0 <= t && k1 >= t) || (k0 >= t && k1 <= t);

            // Try the fast solver first.
            if (Curve.GetFilletPoints(curve, curve, radius, t, t, out t0, out t1, out _))
            {
                // Closed curves accept the fast result without the straddle check, since the
                // fillet may wrap across the seam.
                if (curve.IsClosed || IsValid(t0, t1))
                {
                    return true;
                }
            }

            // Failing that, we'll have to baby our way to a result
            var len = curve.GetLength(new Interval(curve.Domain.T0, t));
            var left = 0.5 * radius;
            var right = 0.5 * radius;
            // At most 16 rounds; each probes once to the left and once to the right.
            for (int attempts = 0; attempts < 16; attempts++)
            {
                // Resolve with both ends to find possible targets.
                if (curve.LengthParameter(len - left, out var p0))
                {
                    if (Curve.GetFilletPoints(curve, curve, radius, p0, p0, out t0, out t1, out _) &&
                        IsValid(t0, t1))
                    {
                        return true;
                    }

                    // A lower point left of t means the probe overshot, so the offset halves;
                    // otherwise it grows by half.
                    left = t0 < t ? 0.5 * left : 1.5 * left;
                }
                else
                {
                    // An out-of-range length probe halves the step so the next try lands closer to
                    // t.
                    left *= 0.5;
                }
                if (curve.LengthParameter(len + right, out var p1))
                {
                    if (Curve.GetFilletPoints(curve, curve, radius, p1, p1, out t0, out t1, out _) &&
                        IsValid(t0, t1))
                    {
                        return true;
                    }

                    // The right side mirrors the left: a lower point below t grows the offset,
                    // otherwise it shrinks.
                    right = t0 < t ? 1.5 * right : 0.5 * right;
                }
                else
                {
                    right *= 0.5;
                }
            }

            // t0 and t1 still come out non-sensible, return the original t value.
            t0 = t;
            t1 = t;
            return false;
        }

        /// <summary>Performs a fillet operation on a curve.</summary>
        /// <param name="curve">Curve to perform fillet upon.</param>
        /// <param name="t">Target parameter to find the nearest fillet points to.</param>
        /// <param name="radius">Fillet radius.</param>
        /// <param name="primary">
        /// Primary fillet solution (the one with the smaller fillet arc). Null is returned if fillet fails.
        /// </param>
        /// <param name="secondary">
        /// Secondary fillet solution (the one with the larger fillet arc). Null is returned if fillet fails.
        /// </param>
        /// <returns>True if a valid result was found, otherwise false.</returns>
        /// <seealso cref="FilletPoints"/>
        public static bool Fillet(
            Curve curve,
            double t,
            double radius,
            out FilletSolution primary,
            out FilletSolution secondary)
        {
            if (!FilletPoints(curve, t, radius, out var p0, out var p1))
            {
                primary = null;
                secondary = null;
                return false;
            }

            var min = curve.Domain.Min;
            var max = curve.Domain.Max;
            // Ordering p0 <= p1 makes the trims below run forward along the domain.
            Grasshopper2.Maths.Sort(ref p0, ref p1);
            // Both arcs join the same two points; each starts tangent at a different end, giving
            // the two complementary solutions.
            var arc0 = new Arc(curve.PointAt(p0), curve.TangentAt(p0), curve.PointAt(p1));
            var arc1 = new Arc(curve.PointAt(p1), curve.TangentAt(p1), curve.PointAt(p0));
            // The first solution keeps the curve outside [p0, p1], omitting a piece that would be
            // empty at a domain end.
            FilletSolution solution0 = new FilletSolution(
                arc0,
                min < p0 ? curve.Trim(min, p0) : null,
                p1 < max ? curve.Trim(p1, max) : null);
            // The second solution keeps only the middle span, with no trailing segment.
            FilletSolution solution1 = new FilletSolution(
                arc1,
                p0 < p1 ? curve.Trim(p0, p1) : null,
                null);
            // The shorter arc is primary, matching the documented ordering.
            if (arc0.Length < arc1.Length)
            {
                primary = solution0;
                secondary = solution1;
            }
            else
            {
                primary = solution1;
                secondary = solution0;
            }

            return true;
        }

        /// <summary>Represents a fillet process on a curve with fillet arc, and leading and trailing segments.</summary>
        public class FilletSolution
        {
            /// <summary>Initialises a new instance of <see cref="FilletSolution"/>.</summary>
            /// <param name="arc">Fillet arc to use.</param>
            /// <param name="leading">Segment which preceeds the fillet arc.</param>
            /// <param name="trailing">Segment which follows the fillet arc.</param>
            public FilletSolution(Arc arc, Curve leading, Curve trailing)
            {
                FilletArc = arc;
                LeadingSegment = leading;
                TrailingSegment = trailing;
            }

            /// <summary>Fillet arc.</summary>
            public Arc FilletArc { get; }

            /// <summary>Segment preceeding the fillet arc.</summary>
            public Curve LeadingSegment { get; }

            /// <summary>Segment following the fillet arc.</summary>
            public Curve TrailingSegment { get; }

            /// <summary>Merges the components of the filleted curve into a single polycurve.</summary>
            /// <returns>A curve.</returns>
            public Curve ToCurve()
            {
                var c = new PolyCurve();
                // Segments are appended in curve order, leading, arc, trailing, so the polycurve
                // stays continuous.
                if (!(LeadingSegment is null)) c.Append(LeadingSegment);
                c.Append(FilletArc);
                if (!(TrailingSegment is null)) c.Append(TrailingSegment);
                return c;
            }
        }
    }
}
