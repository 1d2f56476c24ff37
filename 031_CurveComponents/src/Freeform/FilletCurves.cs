/*
 * Joins two curves with a fillet arc whose radius is the largest value inside a given interval
 * that still gives a single joined result. Process reads the curves, the radius interval and the
 * tolerances, then picks one point per curve: the closest points between the two curves, or the
 * cue point projected onto each curve. It shifts those points along their curves before the
 * search. The local FindFillet bisects the radius interval and calls RhinoCommon's
 * CreateFilletCurves at each trial. It shares the curves, points, interval and tolerances with
 * Process through closure.
 */
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.Geometry;
using GrasshopperIO;
using System;
using System.Linq;

namespace CurveComponents.Freeform
{
    [IoId("00000000-ee93-41dd-88ae-a2cc08c6b015")]
    [Author("PersonA")]
    public sealed class FilletCurves : Grasshopper2.Components.Component
    {
        public FilletCurves()
          : base(new Grasshopper2.UI.Nomen("Fillet Curves", "Join two curves with a fillet arc near a given point.", "Curve", "Freeform", 2, Rank.Normal))
        { }

        public FilletCurves(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            _ = inputs.AddCurve("Curve A", "Ca", "First curve to fillet.", Access.Item, Requirement.MayBeMissing).Set(new Line(0, 0, 0, 0, 5, 0));
            _ = inputs.AddCurve("Curve B", "Cb", "Second curve to fillet.", Access.Item, Requirement.MayBeMissing).Set(new Arc(new Point3d(0, 5, 0), Vector3d.XAxis, new Point3d(5, 0, 0)));
            _ = inputs.AddInterval("Radius", "Rd", "Fillet radius interval. A fillet arc with the biggest possible radius within this range will be created.", Access.Item, Requirement.MayBeMissing).Set(new Interval(0.25, 1.0));
            _ = inputs.AddPoint("Point", "Pt", "Optional cue point for fillet location.", Access.Item, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            _ = outputs.AddCurve("Curve", "Cr", "Filleted and joined curves.", Access.Item);
            _ = outputs.AddNumber("Radius", "Rd", "Radius used for fillet.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItemWithCurveAssistant(0, out object? dataA, out ICurveAssistant assistA);
            _ = access.GetItemWithCurveAssistant(1, out object? dataB, out ICurveAssistant assistB);
            _ = access.GetItem(2, out Interval radius);
            // The two GetTolerance overloads fill the absolute tolerance and the angle tolerance,
            // and both are passed on to CreateFilletCurves.
            _ = access.GetTolerance(out double abs);
            Angle ang = default;
            _ = access.GetTolerance(out ang);
            var hasPt = access.GetItem(3, out Point3d pick);

            // Orders the interval and clamps both ends to zero or more, so FindFillet can treat T0
            // as the lower bound; a reversed input such as (1, -0.5) becomes (0, 1).
            radius.MakeIncreasing();
            radius.T0 = Math.Max(0.0, radius.T0);
            radius.T1 = Math.Max(0.0, radius.T1);

            Curve curveA = assistA.ConvertToRhinoCurve(dataA);
            Curve curveB = assistB.ConvertToRhinoCurve(dataB);

            if (curveA == null || curveB == null)
            {
                access.AddError("Invalid Curve", "Curve could not be converted into a Rhino compliant type.");
                return;
            }

            var pA = pick;
            var pB = pick;

            // Without a cue point, the two closest points between the curves serve as the fillet
            // picks; with one, the same point is projected onto each curve separately.
            if (hasPt == false)
                curveA.ClosestPoints(curveB, out pA, out pB);
            else
            {
                if (curveA.ClosestPoint(pA, out double t))
                    pA = curveA.PointAt(t);

                if (curveB.ClosestPoint(pB, out double tB))
                    pB = curveB.PointAt(tB);
            }

            // The shift distance is the largest allowed radius, but never less than the absolute
            // tolerance.
            double adjust = Math.Max(abs, radius.T1);

            // Make sure the ends are far enough away from the closest point that a non-zero fillet is possible.
            pA = Adjusted(curveA, pA);
            pB = Adjusted(curveB, pB);

            (Curve fillet, double r) = FindFillet();
            if (fillet == null)
            {
                access.AddError("Fillet Failure", "No fillet could be found given the input constraints.");
            }
            else
            {
                access.SetItem(0, fillet);
                access.SetItem(1, r);
            }

            // Local function to find a point on a curve within a centrally space buffer zone.
            Point3d Adjusted(Curve curve, Point3d pick)
            {
                if (curve.ClosestPoint(pick, out double t) == false)
                    return pick;

                var l = curve.GetLength();
                var lA = curve.GetLength(new Interval(curve.Domain.T0, t));
                var lB = l - lA;

                // The pick moves by adjust toward the longer side of the curve. With length 10, a
                // pick at lA = 7 and adjust 1 gives lB = 3 and dist = 6, while a pick at lA = 2
                // gives dist = 3. The result is clipped to [0, l] so short curves do not overrun
                // their ends.
                var dist = lA >= lB ? lA - adjust : lA + adjust;
                dist = dist.Clip(0.0, l);

                if (curve.PointAtLength(dist) is Point3d pt)
                    return pt;

                return pick;
            }

            // Local function to find the largest fillet for a pair of curves between the end of the range.
            (Curve r, double rad) FindFillet()
            {
                // Bisection over [T0, T1] that starts with T1. A trial fails when
                // CreateFilletCurves returns nothing or more than one curve, since join is
                // requested and one curve is the joined result; a failure lowers hi. A success
                // records the radius and raises minRad. At most 63 trials run.
                var minRad = radius.T0;
                var hi = radius.T1;
                var testRad = hi;
                var highestMatch = 0.0;
                Curve bestResult = null;
                const int limit = 64;
                for (int i = 1; i < limit; i++)
                {
                    var crvs = Curve.CreateFilletCurves(curveA, pA, curveB, pB, testRad, true, true, true, abs, ang.Radians);
                    if (crvs.IsNullOrEmpty() || crvs.Length > 1)
                    {
                        hi = testRad;
                        testRad = 0.5 * minRad + 0.5 * hi;
                        // Stops once the trial comes within 1e-6 of T0. For example, with (0.25,
                        // 1.0) and repeated failures, the trials go 1.0, 0.625, 0.4375, 0.34375
                        // and so on toward 0.25.
                        if (testRad < radius.T0 + 1e-6) break;
                    }
                    else
                    {
                        if (testRad > highestMatch)
                        {
                            highestMatch = testRad;
                            bestResult = crvs[0];
                        }

                        minRad = testRad;
                        // A success at T1 itself makes the next trial equal T1 and ends the loop
                        // at once; otherwise a success at 0.625 with hi 1 gives a next trial of
                        // 0.8125.
                        testRad = 0.5 * minRad + 0.5 * hi;
                        if (testRad > radius.T1 - 1e-6) break;
                    }
                }
                // Returns a null curve and radius 0 when no trial succeeded, which Process reports
                // as an error.
                return (bestResult, highestMatch);
            }
        }
    }
}
