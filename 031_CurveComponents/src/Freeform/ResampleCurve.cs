/*
 * Rebuilds one input curve with a control-point count that keeps the rebuild within a tolerance of
 * the original, and reports the deviation it reached. The tolerance comes from the input when
 * given, and otherwise from the absolute tolerance pin. Process searches between a lower bound
 * that has failed and an upper bound that fits. It widens the upper bound when every count tried
 * so far has failed, and stops after at most 64 rebuilds.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurveComponents.Freeform
{
    [Author("ObleDor")]
    [IoId("00000000-40c9-4cad-9130-8666e2ee4a83")]
    public sealed class ResampleCurve : Component, IPinCushion
    {
        /// <summary>
        ///  Initializes a new instance of the <see cref="ResampleCurve"/> class.
        /// </summary>
        public ResampleCurve()
          : base(new Nomen("Resample Curve", "Rebuild a curve within a given tolerance.", "Curve", "Freeform", 30))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResampleCurve"/> class.
        /// </summary>
        /// <param name="reader">The reader from which to read.</param>
        public ResampleCurve(IReader reader)
          : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Inputs.

            ((Parameter)inputs.AddCurve(
                "Curve",
                "Cu",
                "Curve to resample.",
                Access.Item))
                .Set(new Circle(Plane.WorldXY, 1));

            inputs.AddNumber(
                "Tolerance",
                "Tl",
                "Optional allowed deviation between input and resampled curve. If omitted, the Absolute Tolerance Pin is used as a fallback.",
                new UiNumber(3, 0, 0, 1),
                Access.Item,
                Requirement.MayBeMissing);

            inputs.AddInteger(
                "Degree",
                "Dg",
                "Optional curve degree override.",
                new UiInteger(3, 1, 11),
                Access.Item,
                Requirement.MayBeMissing);

            ((Parameter<bool>)inputs.AddBoolean(
                "Keep Tangents",
                "Tn",
                "If true, the tangents at the curve ends are kept.",
                Access.Item))
                .Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            // Outputs.

            outputs.AddCurve(
                "Curve",
                "Cr",
                "Resampled curve.",
                Access.Item);

            outputs.AddNumber(
                "Deviation",
                "Dv",
                "Maximum deviation between the original and the resampled curve.",
                Access.Item);
        }

        /// <summary>
        /// Declares the tolerance pins this component accepts; the absolute one supplies the
        /// fallback tolerance in Process.
        /// </summary>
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
            // Fetch.

            access.GetItemWithCurveAssistant(0, out object γ, out var γa);

            if (!access.GetItem(1, out double τ))
                access.GetTolerance(out τ);

            // Int32.MinValue marks a missing degree, so it can be replaced once the curve is
            // known.
            if (!access.GetItem(2, out int d))
                d = Int32.MinValue;

            access.GetItem(3, out bool b);

            // Solve.

            var γ_ = γa.ConvertToRhinoCurve(γ);
            if (γ_ is null)
            {
                access.AddError("Invalid curve type.", "Input curve could not be converted to a valid Rhino curve.");
                return;
            }

            // With no degree given, the curve's own degree is used, raised to at least 2.
            if (d == Int32.MinValue)
                d = Math.Max(2, γ_.Degree);
            // Out-of-range degrees are clipped rather than rejected, so a degree of 15 warns and
            // continues as 11.
            if (d < 2 || d > 11)
            {
                access.AddWarning("Invalid curve degree.", "Curve degrees are only valid between 1 and 11.");
                d = d.Clip(1, 11);
            }

            // l holds the largest count known to fail (starting at 2) and r the smallest count
            // known to fit (starting at the span count). The first guess m is a tenth of the span
            // count but at least 5, so 80 spans start at m=8 and 20 spans at m=5.
            int
                l = 2,
                r = γ_.SpanCount,
                m = Math.Max(γ_.SpanCount / 10, 5);

            Curve Γ_ = γ_;
            double dmax = 0;

            // Caps the search at 64 rebuilds, so a tolerance that no count can reach still ends
            // the loop.
            int n = 64;
            for (int i = 1; i <= n; i++)
            {
                // Checking the solution token each round lets a cancelled solve stop between
                // rebuilds.
                var token = access.Solution.Token;
                token.ThrowIfCancellationRequested();

                // The degree is held at least two below the control-point count, but never below 1.
                // Example: m=5 with d=3 gives degree 3, while m=4 would give degree 2.
                Γ_ = γ_.Rebuild(m, Math.Max(1, Math.Min(d, m - 2)), b);

                // dmax receives the largest distance between the original and the rebuild,
                // measured to 1e-6.
                Curve.GetDistancesBetweenCurves(γ_, Γ_, 1e-6, out dmax, out _, out _, out _, out _, out _);
                // The search ends once the guess meets a bound, since that count was already
                // tried.
                if (m == r || m == l)
                    break;
                else if (dmax > τ)
                {
                    // A rebuild that is too coarse raises the lower bound. When the guess sits at
                    // or just below r, the upper bound doubles, capped at ten times the span
                    // count, so counts above the span count can be reached. Example: l=5, r=20,
                    // m=12 failing gives l=12 and m=16.
                    l = m;
                    if (m >= r - 1)
                        r = Math.Min(2 * r, γ_.SpanCount * 10);
                    m = Math.Max(m + 1, (m + r) / 2);
                }
                else
                {
                    // A fitting rebuild lowers the upper bound and the guess steps down by at
                    // least one. Example: l=5, m=12 fitting gives r=12 and m=8.
                    r = m;
                    m = Math.Min(m - 1, (m + l) / 2);
                }
            }

            // The outputs are the curve from the final rebuild and the deviation measured for it.
            access.SetItem(0, Γ_);
            access.SetItem(1, dmax);
        }
    }
}
