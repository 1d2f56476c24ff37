/*
 * Fillets each corner of a curve by cutting back the smooth pieces on either side by a distance
 * sampled from a field, then bridging the gaps with balanced biarcs. Process obtains a working
 * copy of the curve, simplifies it, and asks CreateTrimmedSegments for the shortened pieces. That
 * method splits the curve through AppendCurveSegments and shortens each piece with TrimSegment.
 * Process then rebuilds a PolyCurve of pieces and connecting arcs, closing the loop when the input
 * is closed. Absolute and angular tolerance pins are exposed through IPinCushion; those tolerances
 * feed simplification and the control point spacing check.
 */
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Rhino.Geometry;
using GrasshopperIO;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;

namespace CurveComponents.Freeform
{
    [IoId("00000000-848f-4189-bfaf-627d82a77c46")]
    [Author("PersonB")]
    public sealed class FilletDistance : Grasshopper2.Components.Component, IPinCushion
    {
        #region Constructor

        public FilletDistance()
          : base(new Grasshopper2.UI.Nomen("Fillet Distance", "Fillet the corners of a curve by distance.", "Curve", "Freeform", 2, Rank.Normal))
        { }

        public FilletDistance(GrasshopperIO.IReader reader) : base(reader) { }

        #endregion

        protected override void AddInputs(InputAdder inputs)
        {
            _ = inputs.AddCurve("Curve", "Cr", "Curve to fillet.", Access.Item, Requirement.MayBeMissing).Set(new Rectangle3d(Plane.WorldXY, new Interval(-2,2), new Interval(-1,1)));
            _ = inputs.AddField("Distance", "Dx", "Distance from the corner to the fillet start.", new UiNumber(2,1,0.1m,100), Access.Item, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            _ = outputs.AddCurve("Curve", "Cr", "Filleted and joined curves.", Access.Item);
        }

        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
                yield return AngularTolerancePin.Id;
            }
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItemWithCurveAssistant(0, out object dataCubic, out ICurveAssistant assistant);
            _ = access.GetItem(1, out Field field);
           _ = access.GetTolerance(out double abs);
            Angle ang = default;
            _ = access.GetTolerance(out ang);

            // A Rhino curve input is used directly; other curve types go through the curve
            // assistant.
            Curve curve = dataCubic as Curve;
            if (curve == null)
            {
                curve = assistant.ConvertToRhinoCurve(dataCubic);
                if (curve == null)
                {
                    access.AddError("Invalid Curve", "Curve could not be converted into a Rhino compliant curve.");
                    return;
                }
            }

            // The curve is duplicated when it is the input object itself, so the steps below never
            // work on that object.
            if (ReferenceEquals(curve, dataCubic))
                curve = curve.DuplicateCurve();

            // Simplify may rebuild parts as lines and merge parts; when it returns null, the
            // unsimplified curve is kept.
            if (curve.Simplify(CurveSimplifyOptions.RebuildLines | CurveSimplifyOptions.Merge, abs,ang.Radians) is Curve simplified)
                curve = simplified;

            // On failure the input passes through unchanged along with an error. The message names
            // missing segments when the list is empty, and otherwise gives the reason from the
            // splitting step.
            if (CreateTrimmedSegments(curve, field, out List<Curve> segments, abs, out string error) == false || segments.Count == 0)
            {
                if (segments.Count == 0)
                    access.AddError("Fillet failed.", $"No segments found.");
                else
                    access.AddError("Fillet failed.", error);
                access.SetItem(0,dataCubic);
                return;
            }

            PolyCurve output = new PolyCurve();

            // For a closed input, the closing biarc from the last piece's end to the first piece's
            // start goes in first, so the polycurve runs continuously into segments[0].
            if (assistant.IsClosed(dataCubic))
            {
                var endIndex = segments.Count - 1;

                var arc = BiArc.CreateBalanced(segments[endIndex].PointAtEnd, segments[endIndex].TangentAt(segments[endIndex].Domain.Max), segments[0].PointAtStart, segments[0].TangentAt(segments[0].Domain.Min))?.ToCurve();
                if (arc != null && arc.IsValid)
                    output.Append(arc);
            }

            // Each piece is followed by a biarc that matches its end tangent to the next piece's
            // start tangent. If no valid biarc is made, a straight line closes any gap wider than
            // 1e-12, and pieces that touch are appended directly.
            for (int i = 0; i < segments.Count - 1; i++)
            {
                output.Append(segments[i]);
                var arc = BiArc.CreateBalanced(segments[i].PointAtEnd, segments[i].TangentAt(segments[i].Domain.Max), segments[i+1].PointAtStart, segments[i+1].TangentAt(segments[i+1].Domain.Min))?.ToCurve();
                if (arc != null && arc.IsValid)
                    output.Append(arc);
                else if (segments[i].PointAtEnd.DistanceTo(segments[i + 1].PointAtStart) > 1e-12)
                    output.Append(new LineCurve(segments[i].PointAtEnd, segments[i+1].PointAtStart));
            }
            output.Append(segments[^1]);

            access.SetItem(0, output);
        }

        /// <summary>
        /// Returns true with a list of trimmed pieces, or false with an error from the splitting
        /// step. A periodic curve is returned whole as one piece, without trimming. Pieces that
        /// TrimSegment rejects or trims to null are dropped, so the result can hold fewer pieces
        /// than the split, or none.
        /// </summary>
        public static bool CreateTrimmedSegments(Curve c, Field field, out List<Curve> segments, double tolerance, out string error)
        {
            segments = [];
            error = String.Empty;

            if (c.IsPeriodic)
            {
                segments.Add(c.DuplicateCurve());
                return true;
            }
            // Method:
            // 1) Break the curve into individual segments, and test against those.
            // 2) Determine if a segment should be trimmed from the start or the end or both.
            // 3) If trimmed, create a new segment.

            // 1)
            if (AppendCurveSegments(c, segments, tolerance, out error) == false)
                return false;

            // 2)
            var results = new List<Curve>(segments.Count());
            for (int i = 0; i < segments.Count; i++)
            {
                var start = true;
                var end = true;

                // On an open curve the outer ends are not corners, so the first piece keeps its
                // start and the last piece keeps its end; on a closed curve every end is trimmed.
                if (i == 0 && c.IsClosed == false)
                    start = false;

                if (i == segments.Count - 1 && c.IsClosed == false)
                    end = false;

                if (TrimSegment(segments[i], field, start, end, out Curve pieceOut) && pieceOut != null)
                    results.Add(pieceOut);
            }
            segments = results;

            return true;
        }

        /// <summary>
        /// Appends the smooth pieces of c to segments. It recurses into polycurve segments and
        /// splits polylines into one line per consecutive vertex pair. Lines and arcs go in as
        /// single duplicates, and other curves are cut at each G1 discontinuity. The method returns
        /// false only for a NURBS curve rejected by the stacked control point check.
        /// </summary>
        public static bool AppendCurveSegments(Curve c, List<Curve> segments, double tolerance, out string error)
        {
            error = String.Empty;

            if (c is PolyCurve pcrv)
            {
                for (int i = 0; i < pcrv.SegmentCount; i++)
                {
                    AppendCurveSegments(pcrv.SegmentCurve(i), segments, tolerance, out error);
                }
                return true;
            }

            if (c is PolylineCurve pline)
            {
                for (int j = 0; j < pline.PointCount - 1; j++)
                {
                    segments.Add(new LineCurve(pline.Point(j), pline.Point(j + 1)));
                }
                return true;
            }

            // Special check for near-duplicate control points on NURBS curves.
            if (c is Rhino.Geometry.NurbsCurve nurb)
            {
                if (nurb.Degree == 1)
                {
                    // A degree-1 NURBS curve that converts to a polyline is handled as a
                    // PolylineCurve.
                    if (nurb.TryGetPolyline(out var pts))
                        return AppendCurveSegments(new PolylineCurve(pts), segments, tolerance, out error);
                }
                else if (nurb.Points.ValidateSpacing(tolerance, RhinoMath.ZeroTolerance, out int[] _, out int[] incr) && incr.Length > 0)
                {
                    int first = incr[0];
                    int run = 1;
                    for (int i = 1; i < incr.Length; i++)
                    {
                        if (incr[i] - first == 1)
                            run++;
                        else
                            run = 1;

                        if (run == nurb.Degree - 1)
                        {
                            error = $"Degree-{nurb.Degree} curve contains {1 + run} stacked control points.";
                            return false;
                        }
                    }
                }
            }

            if (c is LineCurve || c is ArcCurve)
            {
                segments.Add(c.DuplicateCurve());
                return true;
            }
            var domainD = c.Domain;
            var a = domainD[0];
            var end = domainD[1];

            // Walks the domain from one G1 discontinuity to the next and adds each non-empty span;
            // a discontinuity at the domain end finishes the walk. For example, a curve on [0, 3]
            // with kinks at 1 and 2 gives the pieces [0, 1], [1, 2] and [2, 3].
            while (c.GetNextDiscontinuity(Continuity.G1_locus_continuous, a, end, out double t))
            {
                if (Math.Abs(t - a) > 1e-32)
                {
                    Curve crv = c.Trim(new Interval(a, t));
                    segments.Add(crv);
                }
                if (end - t < 1e-32)
                {
                    return true;
                }

                a = t;
            }
            if (end - a > 1e-32)
                segments.Add(a == domainD[0] ? c.DuplicateCurve() : c.Trim(new Interval(a, end)));
            return true;

        }

        /// <summary>
        /// Cuts back a segment at its flagged ends by the field's value at each end point, measured
        /// along arc length. It returns false for non-finite values or for a distance longer than
        /// the segment. Both distances are sampled even for ends that stay untrimmed, so those ends
        /// must still pass the checks.
        /// </summary>
        public static bool TrimSegment(Curve c, Field field, bool start, bool end, out Curve trimmed)
        {
            var startDist = field.ScalarAt(c.PointAtStart);
            var endDist = field.ScalarAt(c.PointAtEnd);
            var length = c.GetLength();

            trimmed = null;
            if (RhinoMath.IsValidDouble(length) == false)
                return false;

            if (RhinoMath.IsValidDouble(startDist) == false)
                return false;

            if (RhinoMath.IsValidDouble(endDist) == false)
                return false;

            if (startDist > length)
                return false;
            if (endDist > length)
                return false;

            // Both cuts become length fractions measured from the start. Length 10 with startDist
            // 2 and endDist 3 gives 0.2 and 0.7, so the piece keeps the part between 20% and 70%
            // of its length.
            var distStart = startDist / length;
            var distEnd = (length - endDist) / length;

            var a = c.Domain.Min;
            var b = c.Domain.Max;
            if (start)
                c.NormalizedLengthParameter(distStart, out a);
            if (end)
                c.NormalizedLengthParameter(distEnd, out b);

            // Overlapping cuts, such as 6 and 6 on length 10 (fractions 0.6 and 0.4), collapse to
            // a tiny interval at their midpoint instead of an inverted one.
            if (a >= b)
            {
                a = 0.5 * (a + b);
                b = a + 1e-16;
            }

            // Check if no trim is needed.
            if (c.Domain.Min == a && c.Domain.Max == b)
            {
                // The segment itself is returned, not a copy.
                trimmed = c;
            }
            else
            {
                trimmed = c.Trim(new Interval(a, b));
            }

            return true;
        }
    }
}
