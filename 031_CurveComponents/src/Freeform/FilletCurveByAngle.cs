/*
 * Fillets the corners between consecutive segments of a curve, taking each radius from a user
 * function of the signed corner angle. The curve is split into segments. CornerAngle measures each
 * joint, and Inside makes the angle negative at corners that point into a closed planar curve.
 * CreateFillet evaluates the function and, on success, swaps in the trimmed segments and inserts
 * the arc between them. Corners are visited in order, and closed curves also get the last-to-first
 * corner. The segments are then joined into one polycurve, with the arcs and their angles listed
 * in matching order.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using static Rhino.RhinoMath;

namespace CurveComponents.Freeform
{
    /// <summary>Fillet a curve based on segment angle at corner.</summary>
    [IoId("00000000-a9a0-4deb-9878-7038762cebde")]
    [Author("ObleDor")]
    // ReSharper disable once UnusedType.Global
    public sealed class FilletCurveByAngle : Component
    {
        /// <summary>Initialises a new instance of this component.</summary>
        public FilletCurveByAngle()
            : base(new Nomen("Fillet By Angle", "Fillet all the corners of a curve based on their angle.", "Curve", "Freeform", 2, Rank.Vital))
        { }

        /// <summary>Deserialisation constructor.</summary>
        /// <param name="reader">Deserialisation reader.</param>
        public FilletCurveByAngle(IReader reader)
            : base(reader)
        { }

        /// <inheritdoc />
        protected override void AddInputs(InputAdder inputs)
        {
            // The default is a closed eight-point polyline, with equal first and last points,
            // giving seven straight segments.
            var pts = new[]
            {
                new Point3d(0, 0, 0),
                new Point3d(0, 2, 0),
                new Point3d(-1, 2, 0),
                new Point3d(1, 6, 0),
                new Point3d(3, 2, 0),
                new Point3d(2, 2, 0),
                new Point3d(2, 1, 0),
                new Point3d(0, 0, 0)
            };
            inputs.AddCurve("Curve", "Cr", "Curve to fillet.")
                .Set(new Polyline(pts));
            inputs.AddFunction("Radii", "Rf", "The function mapping corner angle to fillet radius. Note that concave corners have negative angles.")
                .Set(new ThresholdFunction(0.0, 1.0, true));
            // This flag decides whether the radius function receives the angle in degrees or
            // radians, and also how the output angles are built.
            inputs.AddBoolean("Degrees", "Dg", "Measure corner angles in degrees.", ("Degrees", "The Radii function is seeded with degree values."), ("Radians", "The Radii function is seeded with radian values."))
                .Set(true);
        }

        /// <inheritdoc />
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Curve", "Cr", "Filleted curve.");
            outputs.AddArc("Arcs", "Ar", "Filleting arcs.", Access.Twig);
            outputs.AddAngle("Angles", "An", "Segment angles at each fillet.", Access.Twig);
        }

        /// <inheritdoc />
        protected override void Process(IDataAccess access)
        {
            access.GetItemWithCurveAssistant(0, out var data, out var assistant);
            access.GetItem(1, out Function function);
            access.GetItem(2, out bool degrees);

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

            if (ReferenceEquals(curve, data)) curve = curve.DuplicateCurve();
            var segments = new List<Curve>(curve.DuplicateSegments());
            var arcs = new List<Arc>();
            var angles = new List<Angle>();
            var closed = curve.IsClosed;
            // The plane is only used by Inside. Open or non-planar curves therefore never produce
            // negative angles.
            var planar = curve.TryGetPlane(out var plane);

            // VectorAngle between the reversed incoming tangent and the outgoing tangent lies in 0
            // to π. A straight continuation gives 180 degrees, a right-angle turn gives 90, and a
            // hairpin gives nearly 0.
            Angle CornerAngle(Curve s1, Curve s2)
            {
                var t1 = s1.TangentAtEnd;
                var t2 = s2.TangentAtStart;
                var a = Vector3d.VectorAngle(-t1, t2);
                if (Inside(s1.PointAtEnd, -t1, t2)) a *= -1;
                return degrees ? Angle.FromDegrees(ToDegrees(a)) : Angle.FromRadians(a);
            }
            // The two tangents sum along the bisector into the wedge between the segments, and the
            // probe steps 1e-6 the other way. At a concave corner that probe lands inside the
            // region, so the angle is negated. Opposite tangents cannot be unitized, so the result
            // is false.
            bool Inside(Point3d p, Vector3d tangentA, Vector3d tangentB)
            {
                if (closed && planar)
                {
                    var t = tangentA + tangentB;
                    if (!t.Unitize()) return false;
                    t *= 0.000001;
                    return curve.Contains(p - t, plane, 0.00000001) == PointContainment.Inside;
                }

                return false;
            }
            // Radii at or below 1e-12 skip the corner. Pick points at 90% of s1 and 10% of s2 tell
            // the fillet solver which ends meet. A result is only accepted when it has exactly
            // three curves, and the third is an arc.
            bool CreateFillet(int i1, int i2)
            {
                var s1 = segments[i1];
                var s2 = segments[i2];
                var an = CornerAngle(s1, s2);
                var r = function.Y(degrees ? an.Degrees : an.Radians);
                if (r <= 0.000000000001) return false;
                var t1 = s1.PointAtLength(0.9 * s1.GetLength());
                var k1 = s2.PointAtLength(0.1 * s2.GetLength());
                var fillet = Curve.CreateFilletCurves(
                    s1, t1,
                    s2, k1,
                    r, false, true, false,
                    0.001, 0.001);
                if (fillet is null || fillet.Length != 3) return false;
                if (fillet[2] is ArcCurve a)
                {
                    segments[i1] = fillet[0];
                    segments[i2] = fillet[1];
                    // The arc goes after s1. For example, [A,B,C] filleted at (0,1) becomes
                    // [A',arc,B',C]. For the closing corner, i1 + 1 equals Count, so the arc is
                    // appended at the end.
                    segments.Insert(i1 + 1, fillet[2]);
                    arcs.Add(a.Arc);
                    angles.Add(an);
                    return true;
                }

                return false;
            }

            for (int i = 0; i < segments.Count - 1; i++)
            {
                if (CreateFillet(i, i + 1))
                {
                    // After an insert, this extra step plus the loop increment moves to B', so the
                    // next corner tried is B'–C and not arc–B'. The loop bound is re-read because
                    // the list grows.
                    i++;
                }
            }

            // The closing corner joins the last segment to the first, and a failure there leaves
            // that corner sharp.
            if (curve.IsClosed)
            {
                CreateFillet(segments.Count - 1, 0);
            }

            var pc = new PolyCurve();
            foreach (var segment in segments)
            {
                pc.Append(segment);
            }

            access.SetItem(0, pc);
            access.SetTwig(1, arcs.ToArray());
            access.SetTwig(2, angles.ToArray());
        }
    }
}
