/*
 * Fillets each corner of a curve with one radius, and can also round smooth bends and open ends
 * that are tighter than that radius. Polylines with at least three vertices take a dedicated
 * corner-fillet path and return straight away. Other curves go through RhinoCommon's
 * CreateFilletCornersCurve, then through the bend pass and the end pass, each of which may replace
 * the working curve. The local DoFillet and the later passes share that captured curve variable,
 * so each step builds on the previous result. Absolute and angular tolerance pins are exposed
 * through IPinCushion.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Freeform
{
    [IoId("00000000-e863-4fc1-9591-72cdb7c25b57")]
    [Author("PersonA")]
    public sealed class FilletEntireCurve : Grasshopper2.Components.Component, IPinCushion
    {
        public FilletEntireCurve()
            : base(new Nomen("Fillet All", "Fillet an entire curve using a single radius.", "Curve", "Freeform", 2, Rank.Important))
        { }

        public FilletEntireCurve(IReader reader) : base(reader) { }

        #region Overrides

        protected override void AddInputs(InputAdder inputs)
        {
            _ = inputs.AddCurve("Curve", "Cr", "Curve to fillet.", Access.Item, Requirement.MayBeMissing).Set(new Rectangle3d(Plane.WorldXY, new Interval(-2, 2), new Interval(-1, 1)));
            _ = inputs.AddNumber("Radius", "Rd", "Fillet radius.", Access.Item, Requirement.MayBeMissing).Set(1.0);
            _ = inputs.AddBoolean("Bends", "Bn", "Fillet bends whose curvature exceeds the filleting radius.",
                ("Bends", "Fillet smooth bends whose curvature exceeds the radius."),
                ("Kinks", "Only fillet sharp kinks."), Access.Item, Requirement.MayBeMissing).Set(true);
            _ = inputs.AddBoolean("Ends", "En", "Fillet the open ends of the curve if their curvature exceeds the filleting radius.",
                ("Ends", "Fillet the ends of the curve."),
                ("Interior", "Only fillet the interior portion of a curve."), Access.Item, Requirement.MayBeMissing).Set(false);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            _ = outputs.AddCurve("Curve", "Cr", "Filleted curve.", Access.Item);
        }

        
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
                yield return AngularTolerancePin.Id;
            }
        }
        #endregion

        #region Processor

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItemWithCurveAssistant(0, out object dataCubic, out ICurveAssistant assistant);
            _ = access.GetItem(1, out double radius);
            _ = access.GetItem(2, out bool bends);
            _ = access.GetItem(3, out bool ends);

            // The sign of the radius is ignored, and a radius below 1e-9 passes the input through
            // unchanged before any conversion.
            radius = Math.Abs(radius);
            if (radius < 1e-9)
            {
                access.SetItem(0, dataCubic);
                return;
            }

            Curve curve = assistant.ConvertToRhinoCurve(dataCubic);

            // Fillets the current curve at parameter τ and, on success, replaces the captured
            // curve with the first solution's curve; on failure it adds an error and leaves the
            // curve as it was.
            bool DoFillet(double τ)
            {
                if (FilletCurve.Fillet(curve, τ, radius, out FilletCurve.FilletSolution mi, out FilletCurve.FilletSolution mj))
                {
                    curve = mi.ToCurve();
                    return true;
                }
                access.AddError("Fillet Failure", $"Fillet failed at parameter {τ:R}.");
                return false;
            }

            if (curve == null)
            {
                access.AddError("Invalid Curve", "Curve could not be converted into a Rhino compliant curve.");
                return;
            }

            // The curve is duplicated when the converted curve is the input object itself, so the
            // input is never the working curve.
            if (ReferenceEquals(curve, dataCubic))
                curve = curve.DuplicateCurve();

            _ = access.GetTolerance(out double abs);
            Angle ang = default;
            _ = access.GetTolerance(out ang);

            // Polyline path: each corner gets the requested radius or the largest one that fits,
            // and bends and ends are not processed.
            if (curve.TryGetPolyline(out Polyline vertices) && vertices.Count >= 3)
            {
                var corners = vertices.CornerFillets(radius);
                var filleted = vertices.FilletCorners(corners);
                if (filleted == null || filleted.IsValid == false)
                {
                    access.AddError("Fillet Failure", "The polyline corners could not be filleted.");
                    return;
                }

                bool reduced = false;
                // Any valid corner whose radius is below 99.99% of the request counts as reduced
                // and triggers a remark.
                foreach (var corner in corners)
                    if (corner.IsValid && corner.Radius < radius * 0.9999) reduced = true;

                if (reduced)
                    access.AddRemark("Reduced Fillets", "Some corners could not accommodate the requested radius and were given the largest fillet that fits.");

                access.SetItem(0, filleted);
                return;
            }

            // A null result keeps the current curve; an invalid result adds an error and also
            // keeps it, and processing continues.
            Curve filletedCrv = Curve.CreateFilletCornersCurve(curve, radius, abs, ang.Radians);
            if (filletedCrv != null && filletedCrv.IsValid == false)
            {
                access.AddError("Fillet Failure", "Fillet operation yielded an invalid result.");
            }
            else
            {
                curve = filletedCrv ?? curve;
            }

            // The arc-span and end tests compare against adjust rather than against radius itself.
            var adjust = radius.Prev(32);

            if (bends)
            {
                // Candidate bends are the points of maximum curvature plus the midpoint of every
                // span that is an arc tighter than adjust.
                var pt = curve.MaxCurvaturePoints() ?? Array.Empty<Point3d>();
                for (int i = 0; i < curve.SpanCount; i++)
                {
                    if (curve.Trim(curve.SpanDomain(i)).TryGetArc(out Arc arc) && arc.Radius < adjust)
                        pt = pt.Append(arc.MidPoint);
                }

                foreach (var p in pt)
                {
                    if (curve.ClosestPoint(p, out double τ))
                    {
                        // Each candidate is projected onto the current curve, which earlier
                        // candidates may already have filleted; candidates more than 1e-6 away
                        // from it are skipped.
                        if (curve.PointAt(τ).DistanceTo(p) < 1e-6)
                        {
                            var k = curve.CurvatureAt(τ);
                            double bendRad = k.Length;
                            // k.Length is the curvature, so 1/k is the local radius. For radius 1,
                            // a curvature of 2 means a local radius of 0.5, so that point is
                            // filleted.
                            if (bendRad > 1e-16 && 1.0 / bendRad < radius)
                                DoFillet(τ);
                        }
                    }
                }
            }

            if (ends)
            {
                // At the start: when the curve starts tighter than adjust, find the parameter τ2
                // where the radius reaches adjust. Build an arc that is tangent to the curve there
                // and passes through the start point, reverse it so it runs from the start to τ2,
                // and place it in front of the rest of the curve. A NaN means no crossing and no
                // change.
                if (curve.RadiusAt(curve.Domain.T0) < adjust)
                {
                    var τ2 = curve.FindRadiusCrossing(adjust, curve.Domain.T0, curve.Domain.T1.Prev(128));
                    if (!double.IsNaN(τ2))
                    {
                        var start = curve.PointAtStart;
                        var end = curve.PointAt(τ2);
                        var tan = -curve.TangentAt(τ2);
                        var fArc = new Arc(end, tan, start);
                        fArc.Reverse();
                        var polyCrv = new PolyCurve();
                        polyCrv.Append(fArc);
                        polyCrv.Append(curve.Trim(τ2, curve.Domain.T1)); 
                        curve = polyCrv;
                    }

                }

                // The end works the same way on the possibly rebuilt curve, with the arc leaving
                // τ2 along the curve tangent and ending at the end point.
                if (curve.RadiusAt(curve.Domain.T1) < adjust)
                {
                    var τ2 = curve.FindRadiusCrossing(adjust, curve.Domain.T1, curve.Domain.T0.Next(128));
                    if (!double.IsNaN(τ2))
                    {
                        var start = curve.PointAt(τ2);
                        var end = curve.PointAtEnd;
                        var tan = curve.TangentAt(τ2);
                        var fArc = new Arc(start, tan, end);
                        var polyCrv = new PolyCurve();
                        polyCrv.Append(curve.Trim(curve.Domain.T0, τ2));
                        polyCrv.Append(fArc);
                        curve = polyCrv;

                    }
                }

            }
            access.SetItem(0, curve);
        }
        #endregion

    }
}
