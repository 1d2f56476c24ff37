using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Linq;

namespace CurveComponents.Freeform
{
    /// <summary>
    /// Rebuilds a curve segment by segment so that each smooth piece gets the fewest control points
    /// keeping it within the deviation, while kinks stay where they are.
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-b2ba-4965-8191-56800f43247a")]
    public sealed class RebuildSegments : Component
    {
        /// <summary>
        ///  Initializes a new instance of the <see cref="RebuildSegments"/> class.
        /// </summary>
        public RebuildSegments()
          : base(new Nomen("Rebuild Segments", "Rebuild all segments of a curve within a specific tolerance.", "Curve", "Freeform", 30))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RebuildSegments"/> class.
        /// </summary>
        /// <param name="reader">The reader from which to read.</param>
        public RebuildSegments(IReader reader)
          : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Inputs.

            var arcA = new Arc(new Point3d(0, 0, 0), new Vector3d(0, 1, 0), new Point3d(1, 1, 0));
            // Default input is two quarter arcs that meet at a cusp at (1,1,0). Both arcs come
            // back unchanged, which shows that arc segments pass through untouched.
            var arcB = new Arc(new Point3d(1, 1, 0), new Vector3d(0, -1, 0), new Point3d(2, 0, 0));
            var defaultCurve = new PolyCurve();
            defaultCurve.Append(arcA);
            defaultCurve.Append(arcB);

            ((Parameter)inputs.AddCurve(
                "Curve",
                "Cu",
                "Curve to rebuild.",
                Access.Item))
                .Set(defaultCurve);

            inputs.AddNumber(
                "Deviation",
                "Dv",
                "Maximum allowed deviation per segment.",
                new UiNumber(3, 0.1m, 0, 1),
                Access.Item);

            inputs.AddInteger(
                "Degree",
                "Dg",
                "Optional curve degree  override.",
                new UiInteger(3, 1, 11),
                Access.Item,
                Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            // Outputs.

            outputs.AddCurve(
                "Curve",
                "Cr",
                "Curve with rebuilt segments.",
                Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            // Fetch.

            access.GetItemWithCurveAssistant(0, out object γ, out var γa);

            access.GetItem(1, out double τ);

            // Int32.MinValue marks a missing degree. RebuildSegment treats any value of zero or
            // below as "use the segment's own degree".
            if (!access.GetItem(2, out int d))
                d = Int32.MinValue;

            // Solve.

            var γ_ = γa.ConvertToRhinoCurve(γ);
            // Curve types the assistant cannot convert end the solution with an error and no
            // output.
            if (γ_ is null)
            {
                access.AddError("Unknown curve type.", "Input curve could not be converted to a valid Rhino curve.");
                return;
            }

            access.SetItem(0, Rebuild(γ_, τ, d));
        }

        static Curve Rebuild(Curve γ, double τ, int d)
        {
            // Lines, polylines and arcs are already exact, so rebuilding them could only add
            // deviation.
            if (γ is LineCurve)
                return γ;

            if (γ is PolylineCurve)
                return γ;

            if (γ is ArcCurve)
                return γ;

            // Each polycurve segment is handled on its own, so nested polycurves and exact
            // segments keep their type.
            if (γ is PolyCurve Γ)
            {
                var Λ = new PolyCurve();
                for (int i = 0; i < Γ.SegmentCount; i++)
                {
                    var ξ = Γ.SegmentCurve(i);
                    ξ = Rebuild(ξ, τ, d);
                    Λ.AppendSegment(ξ);
                }

                return Λ;
            }
            else
            {
                // The discontinuity list includes both curve ends. Two entries therefore mean a
                // single smooth span with no internal kink.
                var ts = γ.GetAllDiscontinuities(Continuity.C0_locus_continuous).ToArray();
                if (ts.Length == 2)
                    return RebuildSegment(γ, τ, d);
                else
                {
                    var Λ = new PolyCurve();
                    for (int i = 0; i < ts.Length - 1; i++)
                    {
                        // Each piece between two consecutive kinks is rebuilt separately, so the
                        // kinks survive as segment joins.
                        var ξ = γ.Trim(new Interval(ts[i], ts[i + 1]));
                        ξ = RebuildSegment(ξ, τ, d);
                        Λ.AppendSegment(ξ);
                    }

                    return Λ;
                }
            }
        }

        /// <summary>
        /// Finds the smallest control-point count in the range [max(2, degree + 1), 1024] whose rebuild stays within τ,
        /// or gives the 1024-point rebuild when none does. It doubles first to bound the count, then bisects.
        /// </summary>
        static Curve RebuildSegment(Curve γ, double τ, int d)
        {
            bool IsWithinTolerance(Curve ξ)
            {
                // The deviation is the maximum distance between the original and the rebuilt
                // segment. 1e-6 is the measuring tolerance passed to the call, not the allowed
                // deviation.
                Curve.GetDistancesBetweenCurves(γ, ξ, 1e-6, out var maxD, out _, out _, out _, out _, out _);
                return maxD <= τ;
            }

            if (d <= 0)
                d = γ.Degree;

            int a = Math.Max(2, d + 1), b = 16;
            // Doubling runs 16, 32, 64… until a count fits or reaches the cap of 1024. After the
            // loop, count a is known or assumed to fail and count b fits or is the cap, so a
            // deviation that no count can meet ends with the 1024-point rebuild.
            while (b < 1024 && !IsWithinTolerance(γ.Rebuild(b, d, preserveTangents: true)))
            {
                a = b;
                b *= 2;
            }

            int l = a, r = b;
            while (l != r)
            {
                // When two counts are adjacent, the lower one is tried first and the upper one is
                // the fallback. Example: l=16, r=17 returns the 16-point rebuild if it fits.
                if (l == r - 1)
                {
                    var Λ = γ.Rebuild(l, d, preserveTangents: true);
                    if (IsWithinTolerance(Λ))
                        return Λ;
                    else
                        return γ.Rebuild(r, d, preserveTangents: true);
                }

                // Bisection keeps r as a fitting count and l as a failing or untested one.
                // Example: l=16, r=32 tests 24.
                int m = (l + r) / 2;
                if (IsWithinTolerance(γ.Rebuild(m, d, preserveTangents: true)))
                    r = m;
                else
                    l = m;
            }

            return γ.Rebuild(l, d, preserveTangents: true);
        }
    }
}
