/*
 * Grasshopper component that builds a pipe whose radius varies along a rail, with radii given at
 * curve loci. Solve resolves each locus to a normalised rail parameter in 0–1 and pairs it with a
 * radius. It then sorts the pairs, merges coincident and near-coincident parameters, and pads the
 * list to cover the rail ends before calling the multi-radius Brep.CreatePipe. A single surviving
 * pair falls back to the constant-radius overload. Solve reads inputs 0–2 itself and takes the cap
 * mode as an argument, so the boolean-cap component can reuse it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-488e-4c1a-9907-1d2be114e0be")]
    [Author("JordanK")]
    public sealed class PipeSurfaceVariable : Component, IPinCushion
    {
        public PipeSurfaceVariable()
          : base(new Nomen("Varying Pipe", "Create a pipe with varying radii at specified loci.", "Surface", "Freeform", 3, Rank.Normal, "Pipe Variable")) { }

        public PipeSurfaceVariable(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Rail", "Rl", "Rail curve at the centre of pipe.")
                .Set(new Circle(Plane.WorldXY, 3.0));
            inputs.AddCurveLocus("Radius Loci", "Lc", "Loci of specified radii.", access: Access.Twig)
                .Set(new CurveLocus[] { CurveLocus.FromRatio(0.0), CurveLocus.FromRatio(0.25), CurveLocus.FromRatio(0.5), CurveLocus.FromRatio(0.75), CurveLocus.FromRatio(1.0) });
            inputs.AddNumber("Radii", "Rd", "Radii at loci.", access: Access.Twig)
                .Set(new double[] { 0.25, 1.0, 0.25, 1.0, 0.25 });
            inputs.AddEnum("Cap", "Cp", "Pipe cap shape.", PipeCapMode.None);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Pipe Surface", "Pi", "Variable pipe surface around rail curve.");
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
            access.GetItem(3, out PipeCapMode cap);
            Solve(access, cap);
        }

        internal static void Solve(IDataAccess access, PipeCapMode capMode)
        {
            access.GetItemWithCurveAssistant(0, out object? curveObject, out ICurveAssistant curveAssistant);
            access.GetTwig(1, out Twig<CurveLocus> twLoci);
            access.GetTwig(2, out Twig<double> twRadii);

            Curve? curve = curveAssistant.ConvertToRhinoCurve(curveObject);
            if (curve is null)
            {
                access.AddError("Invalid Input", "The rail curve could not be converted to a Rhino compliant curve type.");
                return;
            }
            access.GetTolerance(out double tolerance);
            Angle angularTolerance = default;
            access.GetTolerance(out angularTolerance);

            // Extract parameters and radii from the input trees
            int count = twLoci.ItemCount;
            // The arrays are sized to the total item count as an upper bound and trimmed later to
            // the number of accepted pairs.
            double[] ts = new double[count];
            double[] rs = new double[count];

            count = 0;
            double t = 0.0;
            // One pair is taken per leaf of the loci twig, and when the radii twig has fewer
            // leaves its last leaf is reused through Math.Min.
            for (int i = 0; i < twLoci.LeafCount; ++i)
            {
                var lpear = twLoci[Math.Min(i, twLoci.LeafCount - 1)];
                var rpear = twRadii[Math.Min(i, twRadii.LeafCount - 1)];
                // Null leaves and NaN radii are skipped silently; only loci that cannot be
                // resolved raise a warning.
                if (lpear is null || rpear is null || double.IsNaN(rpear.Item)) continue;

                if (!lpear.Item.ResolveToParameter(curveObject, curveAssistant, curve, out t))
                {
                    access.AddWarning("Invalid Locus", "A curve locus could not be resolved and will be ignored.");
                    continue;
                }
                // Parameters are stored as ratios of the rail domain clipped to 0–1, so the end
                // handling below can compare against 0 and 1.
                ts[count] = curve.Domain.NormalizedParameterAt(t).Clip(0.0, 1.0);
                rs[count] = rpear.Item;
                count++;
            }
            if (count == 0)
            {
                access.AddError("Insufficient Input", "At least one valid locus+radius pair is needed.");
                return;
            }
            if (count == 1)
            {
                // With only one pair there is nothing to interpolate, so the constant-radius pipe
                // is built with rail fitting on.
                Brep[] breps = Brep.CreatePipe(curve, rs[0], true, capMode, true, tolerance, angularTolerance.Radians);
                PipeSurface.AssignPipe(access, 0, breps);
            }
            else
            {
                // Trimming to count drops the unused slots, which would otherwise sort in as
                // zeros; Array.Sort then orders by parameter and moves each radius with its
                // parameter.
                Array.Resize(ref ts, count);
                Array.Resize(ref rs, count);

                // Sort the locus+radius pairs
                Array.Sort(ts, rs);

                // Remove lps with identical parameters
                for (int i = ts.Length - 1; i > 0; i--)
                {
                    // Walking from the end lets RemoveAt shrink the arrays without skipping
                    // entries, and each duplicate is folded into its predecessor by averaging, so
                    // t 0.5, 0.5 with r 1, 3 leaves t 0.5 with r 2.
                    if (ts[i] == ts[i - 1])
                    {
                        rs[i - 1] = 0.5 * rs[i - 1] + 0.5 * rs[i];
                        rs = rs.RemoveAt(i);
                        ts = ts.RemoveAt(i);
                    }
                }

                // Handle closed rail
                if (curve.IsClosed && ts[0] == 0.0 && ts.Last() == 1.0)
                {
                    // On a closed rail, parameters 0 and 1 are the same point, so their radii are
                    // averaged into the start entry and the end entry is dropped.
                    rs[0] = 0.5 * rs[0] + 0.5 * rs.Last();
                    rs = rs.RemoveAt(rs.Length - 1);
                    ts = ts.RemoveAt(ts.Length - 1);
                }

                // Remove lps with nearly identical parameters
                for (int i = 0; i < ts.Length - 1; i++)
                {
                    // When NumbersBetween rates two neighbouring parameters under 16 apart, the
                    // entry at i is removed, and i-- re-checks that index against its new
                    // neighbour.
                    if (ts[i].NumbersBetween(ts[i + 1]) < 16)
                    {
                        rs[i] = 0.5 * rs[i] + 0.5 * rs[i + 1];
                        ts = ts.RemoveAt(i);
                        rs = rs.RemoveAt(i);
                        i--;
                    }
                }

                // Add start and/or end lps as appropriate
                if (curve.IsClosed)
                {
                    // closed curves match up at the end points so either both
                    // exist in the list or they both need to be added
                    FixClosedRadiusPairs(ref ts, ref rs);
                }
                else
                {
                    // An open rail gets explicit entries at both 0 and 1.
                    FixOpenRadiusPairs(ref ts, ref rs);
                }

                // The true argument turns on local blending, and rail fitting is always on here,
                // whereas in the constant pipe it is an input.
                Brep[] breps = Brep.CreatePipe(curve, ts, rs, true, capMode, true, tolerance, angularTolerance.Radians);
                PipeSurface.AssignPipe(access, 0, breps);
            }
        }

        /// <summary>
        /// Ensures an open rail's list starts at 0 and ends at 1. A value within 1e-9 of an end is
        /// snapped onto it; otherwise an end entry is added that copies the nearest radius, and
        /// count tracks the last index across the insert. Example: t 0.3, 0.7 with r 1, 2 becomes t
        /// 0, 0.3, 0.7, 1 with r 1, 1, 2, 2.
        /// </summary>
        private static void FixOpenRadiusPairs(ref double[] ts, ref double[] rs)
        {
            int count = rs.Length - 1;

            if (ts[0] < 1e-9)
            {
                ts[0] = 0.0;
            }
            else
            {
                ts = ts.Insert(0, 0.0);
                rs = rs.Insert(0, rs[0]);
                count++;
            }

            if (ts[count] > 0.999999999)
            {
                ts[count] = 1.0;
            }
            else
            {
                ts = ts.Append(1.0);
                rs = rs.Append(rs[count]);
            }
        }

        /// <summary>
        /// Ensures a closed rail's list starts at 0, then folds any entry near 1 into the start,
        /// since both ends meet. Example: t 0.2, 1.0 with r 3, 5 first gains t 0 with r 3; the end
        /// radius 5 then replaces that start radius and the 1.0 entry is removed, giving t 0, 0.2
        /// with r 5, 3. If the start entry already existed, the two radii are averaged instead.
        /// </summary>
        private static void FixClosedRadiusPairs(ref double[] ts, ref double[] rs)
        {
            int count = ts.Length - 1;
            bool created_t0 = false;

            if (ts[0] < 1e-9)
            {
                ts[0] = 0.0;
            }
            else
            {
                created_t0 = true;
                ts = ts.Insert(0, 0.0);
                rs = rs.Insert(0, rs[0]);
                count++;
            }

            if (ts[count] > 0.999999999)
            {
                if (created_t0)
                {
                    rs[0] = rs[count];
                }
                else
                {
                    rs[0] = 0.5 * rs[0] + 0.5 * rs[count];
                }
                ts = ts.RemoveAt(count);
                rs = rs.RemoveAt(count);
            }
        }
    }
}
