/*
 * Offsets a closed curve within a plane until its enclosed area reaches a target area, and outputs
 * the curve and the distance used. Process flattens the curve onto the offset plane. Nested
 * functions then share and update the locals offsetCurve, offsetArea and offsetSign on every
 * trial: Offset builds one trial curve, Subject turns a distance into an area error, Ascertain
 * picks the offset sign, FindStart brackets the distance, and FindRoot refines it. The curve from
 * the last Subject call is what gets output, and Ascertain must set offsetSign before FindStart
 * and FindRoot run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace CurveComponents.Freeform;

[IoId("00000000-8f7b-4506-ab45-978e9aedb045")]
[Grasshopper2.Author("LisaK")]
public sealed class OffsetToArea : Component, IPinCushion
{
    public OffsetToArea()
        : base(new Nomen("Offset To Area", "Offset a closed curve until a given area is reached.", "Curve", "Freeform", 5, Rank.Vital))
    {
    }

    public OffsetToArea(IReader reader)
        : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddCurve("Curve", "Cr", "Curve to offset.", Access.Item, Requirement.MustExist)
            .Set(new Rectangle3d(Plane.WorldXY, new Interval(-0.5, 0.5), new Interval(-0.5, 0.5)));
        inputs.AddNumber("Area", "Ar", "Target area.", Access.Item, Requirement.MustExist).Set(3.0);
        inputs.AddPlane("Plane", "Pl", "Optional offset plane.", Access.Item, Requirement.MayBeMissing);
        inputs.AddEnum("Corner Style", "Cs", "Styling applied to kinky curve corners.", CurveOffsetCornerStyle.Sharp, Access.Item, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddCurve("Curve", "Cr", "Offset curve.", Access.Item);
        outputs.AddNumber("Distance", "Di", "Offset distance used to obtain result.", Access.Item);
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
        access.GetItemWithCurveAssistant(0, out object curveItem, out ICurveAssistant curveAssistant);
        access.GetItem(1, out double goal);
        access.GetItem<int>(3, out int cornerStyle);

        // The target area is clamped to the range 1e-12 to 1e+24, so a zero or negative target is
        // corrected before any area comparison.
        access.RectifyDomain(ref goal, new ValueTuple<double, double>(1e-12, 1e+24), "target area");
        access.GetTolerance(out double abs);
        Angle ang = default;
        access.GetTolerance(out ang);

        var rhino = curveAssistant.ConvertToRhinoCurve(curveItem);
        if (rhino == null)
        {
            access.AddError("Invalid Curve", "Curve could not be converted into a Rhino compliant type.");
            return;
        }

        // When FindOffsetPlane returns false, nothing is output.
        if (!OffsetCurve.FindOffsetPlane(access, 2, rhino, out Plane plane))
            return;

        // When conversion hands back the input object itself, it is duplicated so that the
        // in-place projection below cannot alter the upstream data.
        if ((object)rhino == curveItem)
            rhino = rhino.DuplicateCurve();
        // The projection flattens the curve onto the plane, so every area and offset below is
        // measured in that plane.
        rhino.Transform(Transform.PlanarProjection(plane));

        var initialProps = AreaMassProperties.Compute(rhino);
        if (initialProps == null)
        {
            access.AddError("Invalid Curve", "The area of the curve could not be computed, make sure it is closed.");
            return;
        }
        double initialArea = initialProps.Area;
        bool shrink = goal < initialArea;

        // When the area already lies within 1% of abs of the goal, the flattened curve is output
        // with a distance of 0.
        if (Math.Abs(goal - initialArea) < abs * 0.01)
        {
            access.SetItem(0, rhino);
            access.SetItem(1, 0.0);
            return;
        }

        Curve offsetCurve = rhino;
        double offsetArea = initialArea;
        var offsetSign = 1;
        // offsetUnit estimates the distance as area gap over length: a unit square (area 1, length
        // 4) aiming at area 3 gives 2 / 4 = 0.5.
        var offsetUnit = Math.Abs(goal - offsetArea) / rhino.GetLength();

        Curve Offset(double distance, out double area)
        {
            CancellationToken token = access.Solution.Token;
            token.ThrowIfCancellationRequested();

            // offsetSign is still 1 while Ascertain probes, so those probes use their raw signs.
            // plane.Origin is passed as the side point.
            Curve[] raw = rhino.Offset(plane.Origin, plane.Normal, distance * offsetSign, abs, ang.Radians, false, (CurveOffsetCornerStyle)cornerStyle, CurveOffsetEndStyle.None);
            if (raw.IsNullOrEmpty())
            {
                area = 0.0;
                return null;
            }

            // A single result is accepted without a closure check. When there are several, only
            // closed pieces are considered, and the curve and area kept by MaximumSearch are
            // returned.
            if (raw.Length == 1)
            {
                area = AreaMassProperties.Compute(raw[0]).Area;
                return raw[0];
            }

            var search = new MaximumSearch<Curve>();
            foreach (Curve offset in raw)
            {
                if (offset.IsClosed)
                    search.Consider(AreaMassProperties.Compute(offset).Area, offset);
            }

            area = search.Boundary;
            return search.Instance;
        }

        // Every call overwrites offsetCurve and offsetArea. The return value, goal minus area, is
        // zero at the target and changes sign across it.
        double Subject(double distance)
        {
            offsetCurve = Offset(distance, out double a);
            offsetArea = a;
            return goal - offsetArea;
        }

        bool Ascertain()
        {
            // With abs 0.01 and offsetUnit 0.5, the probe distance is min(0.1, 0.05) = 0.05, tried
            // once in each direction. A direction is accepted when its area lies between the
            // starting area and the goal; if both qualify, the one closer to the goal wins.
            double dist = Math.Min(10.0 * abs, 0.1 * offsetUnit);
            Subject(dist);
            double areaa = offsetArea;
            Subject(-dist);
            double areab = offsetArea;

            if (areaa.IsBetween(initialArea, goal))
            {
                if (areab.IsBetween(initialArea, goal))
                {
                    offsetSign = Math.Abs(goal - areaa) < Math.Abs(goal - areab) ? 1 : -1;
                    return true;
                }
                offsetSign = 1;
                return true;
            }

            if (areab.IsBetween(initialArea, goal))
            {
                offsetSign = -1;
                return true;
            }
            access.AddError("Conflicting Offset", "Offsets in both directions made things worse, the search for a solution cannot be started.");
            return false;
        }

        bool FindStart(out double min, out double max)
        {
            min = 0.0;
            max = 0.5 * offsetUnit;

            Subject(max);

            // A zero area means the trial offset failed, so max is halved until an offset works,
            // giving up once max drops below abs.
            while (offsetArea == 0.0)
            {
                max *= 0.5;
                if (max < abs)
                    return false;
                Subject(max);
            }

            // Starting from max = 0.5 * offsetUnit (0.25 in the square example), max doubles with
            // min trailing it while the area still falls short of the goal, for up to 16 tries.
            for (var i = 0; i < 16; i++)
            {
                var tooSmall = shrink && offsetArea > goal || !shrink && offsetArea < goal;

                if (tooSmall)
                {
                    min = max;
                    max *= 2.0;
                    Subject(max);
                    continue;
                }

                // If the first max already overshot, there is no lower bound yet. min then starts
                // at a quarter of max and is halved, up to 16 times, until it no longer
                // overshoots.
                if (min == 0.0)
                {
                    min = 0.25 * max;
                    Subject(min);

                    for (var k = 0; k < 16; k++)
                    {
                        var tooBig = shrink && offsetArea < goal || !shrink && offsetArea > goal;
                        if (!tooBig)
                            break;

                        min *= 0.5;
                        Subject(min);
                    }
                }

                return true;
            }
            access.AddError("Undefined Offset", "No offset range could be found which encompasses the target length.");
            return false;
        }

        if (!Ascertain())
            return;

        if (!FindStart(out double min, out double max))
            return;

        double diff = default;
        // FindRoot searches the bracket through Subject with a tolerance of 0.01 * abs and 32
        // steps. diff, passed by reference, becomes the Distance output.
        FindRoot(Subject, (min, max), 0.01 * abs, 32, ref diff);

        // The error and warning thresholds are fixed areas of 0.1 and 0.0001, independent of abs.
        // offsetCurve is output even after the error.
        if (Math.Abs(offsetArea - goal) > 0.1)
            access.AddError("Incorrect Offset", "No offset could be found which approximates the target area.");
        else if (Math.Abs(offsetArea - goal) > 0.0001)
            access.AddWarning("Inaccurate Offset", "The target area could only roughly be approximated.");

        access.SetItem(0, offsetCurve);
        access.SetItem(1, diff);
    }
}
