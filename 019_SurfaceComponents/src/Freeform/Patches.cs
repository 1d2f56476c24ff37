/*
 * Three Grasshopper components build variational patches through the shared VariationalPatching
 * helper. Patch works from loose boundary curves, interior curves and points. PatchEdges matches
 * boundary curves against the naked edges of surrounding surfaces so the patch can carry
 * continuity across them. PatchHoles finds the naked loops of one surface, patches the chosen ones
 * and joins the patches back onto it. Each component appends the shared settings inputs after its
 * own inputs and reads them at the matching index, turns its inputs into Rhino constraints, calls
 * Solve with the data access, and sets an output only when Solve returns a Brep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
    /// <summary>
    /// Creates a variational patch through optional boundary curves and optional interior constraints.
    /// </summary>
    [IoId("00000000-48f1-43e7-bd22-8d96892d7b9a")]
    [Author("ObleDor")]
    public sealed class Patch : ModularComponent, IPinCushion
    {
        public Patch() : base(new Nomen("Patch", "Create a smooth patch surface through curves and points.", "Surface", "Freeform", 2, Rank.Obscure))
        {
        }

        public Patch(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            // Each branch's boundary curves arrive together as one twig, and the input may be
            // empty.
            inputs.RegularAdder.AddCurve("Boundary", "Bn",
                "Optional boundary curves. A closed boundary trims the patch, open curves only shape it.",
                Access.Twig, Requirement.MayBeMissing);

            VariationalPatching.SetIcon(inputs.AddHiddenCurve("Interior Curves", "Ic", "Optional curves inside the boundary which the patch must pass through.", "Constraints", OpenColor.Orange5,
                Access.Twig, Requirement.MayBeMissing), "PatchInteriorCurvesOption");

            VariationalPatching.SetIcon(inputs.AddPoint("Points", "Pt", "Optional points which the patch must pass through.", "Constraints", OpenColor.Orange6,
                Access.Twig, Requirement.MayBeMissing), "PatchInteriorPointsOption");

            // The settings inputs follow the three inputs above, which is why Process reads them
            // starting at index 3.
            VariationalPatching.AddSettingsInputs(inputs);
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.RegularAdder.AddSurface("Patch", "Pa", "Patch surface.", Access.Item);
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
            // These twigs are nullable because every input may be missing. The point twig falls
            // back to an empty array through ?? below.
            access.GetITwig(0, out ITwig? boundaryData);
            access.GetITwig(1, out ITwig? interiorData);
            access.GetTwig(2, out Twig<Point3d>? pointData);

            var settings = VariationalPatching.ReadSettings(access, 3);

            // Curves that convert to null are dropped, and the rest become constraints with no
            // continuity argument.
            Rhino.Geometry.Brep.CurveConstraint[] boundary = CurveBroker.ToRhinoCurves(boundaryData?.NonNullItems)
                .Where(c => c != null)
                .Select(c => new Rhino.Geometry.Brep.CurveConstraint(c))
                .ToArray();
            Rhino.Geometry.Brep.CurveConstraint[] interior = CurveBroker.ToRhinoCurves(interiorData?.NonNullItems)
                .Where(c => c != null)
                .Select(c => new Rhino.Geometry.Brep.CurveConstraint(c))
                .ToArray();
            Rhino.Geometry.Brep.PointConstraint[] points = pointData?.NonNullItems
                .Select(p => new Rhino.Geometry.Brep.PointConstraint(p))
                .ToArray() ?? Array.Empty<Rhino.Geometry.Brep.PointConstraint>();

            // An error is raised only when all three lists are empty. For example, no curves and a
            // single point still make a total of 1 and proceed.
            if (boundary.Length + interior.Length + points.Length == 0)
            {
                access.AddError("No Constraints", "At least one curve or point is required.");
                return;
            }

            // A null result leaves the output unset.
            Brep? result = VariationalPatching.Solve(access, boundary, interior, points, settings);

            if (result != null)
            {
                access.SetItem(0, result);
            }
        }
    }

    /// <summary>
    /// Creates a variational patch which fills the gap between existing surfaces, with tangency or curvature continuity along their edges.
    /// </summary>
    [IoId("00000000-e32c-43ee-9990-2f689caa5b9d")]
    [Author("ObleDor")]
    public sealed class PatchEdges : ModularComponent, IPinCushion
    {
        public PatchEdges() : base(new Nomen("Patch Edges", "Create a patch surface which fills the gap between surfaces, with tangency or curvature continuity along their edges.",
            "Surface", "Freeform", 2, Rank.Obscure))
        {
        }

        public PatchEdges(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            // Unlike in Patch, this input has no MayBeMissing requirement, so Process reads it as
            // a non-nullable twig.
            inputs.RegularAdder.AddCurve("Boundary", "Bn",
                "Curves forming a closed boundary. Curves which coincide with naked edges of the surfaces inherit the continuity, other curves only constrain position.",
                Access.Twig);

            inputs.RegularAdder.AddSurface("Surfaces", "Sf", "Surfaces surrounding the gap.",
                Access.Twig);

            // Tangency is the default continuity. The Position choice skips the edge-match
            // diagnostics below.
            VariationalPatching.SetIcon(inputs.AddEnum<PatchContinuity>("Continuity", "Cn",
                "Continuity between the patch and the surfaces.", "Constraints", OpenColor.Lime5,
                PatchContinuity.Tangency), "PatchContinuityOption");

            VariationalPatching.SetIcon(inputs.AddHiddenCurve("Interior Curves", "Ic", "Optional curves inside the boundary which the patch must pass through.", "Constraints", OpenColor.Orange5,
                Access.Twig, Requirement.MayBeMissing), "PatchInteriorCurvesOption");

            VariationalPatching.SetIcon(inputs.AddHiddenPoint("Interior Points", "Ip", "Optional points inside the boundary which the patch must pass through.", "Constraints", OpenColor.Orange6,
                Access.Twig, Requirement.MayBeMissing), "PatchInteriorPointsOption");

            // These come after five inputs, so Process reads the settings starting at index 5.
            VariationalPatching.AddSettingsInputs(inputs);
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.RegularAdder.AddSurface("Patch", "Pa", "Patch surface.", Access.Item);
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
            access.GetITwig(0, out ITwig boundaryData);
            access.GetITwig(1, out ITwig surfaceData);
            access.GetItem(2, out PatchContinuity continuity);
            access.GetITwig(3, out ITwig? interiorData);
            access.GetTwig(4, out Twig<Rhino.Geometry.Point3d>? interiorPointData);

            var settings = VariationalPatching.ReadSettings(access, 5);

            // After dropping curves that fail conversion, at least one curve must remain or
            // nothing is solved.
            Curve[] boundaryCurves = CurveBroker.ToRhinoCurves(boundaryData.NonNullItems).Where(c => c != null).ToArray();

            if (boundaryCurves.Length == 0)
            {
                access.AddError("No Boundary", "At least one boundary curve is required.");
                return;
            }

            // The element type is nullable, but the Where filter leaves only non-null Breps.
            Brep?[] made = SurfaceBroker.ToBreps(surfaceData.NonNullItems).Where(b => b != null).ToArray();

            // BoundaryConstraints builds the constraint list and also counts how many boundary
            // curves matched a naked edge and how many did not. Those counts drive the messages
            // below.
            List<Rhino.Geometry.Brep.CurveConstraint> boundary =
                VariationalPatching.BoundaryConstraints(boundaryCurves, made, VariationalPatching.ToRhino(continuity), settings.Tolerance, out int matched, out int unmatched);

            // Match diagnostics are reported only for continuity other than position, which asks
            // nothing of the surface edges.
            if (continuity != PatchContinuity.Position)
            {
                // If nothing matched, a warning is raised. Partial matching only adds a remark
                // with the count; for example, 4 curves with 3 matched gives "1 boundary curves do
                // not coincide...".
                if (matched == 0)
                {
                    access.AddWarning("No Edges Matched", "None of the boundary curves coincide with naked edges of the surfaces, "
                        + "so the patch only coincides with the boundary.");
                }
                else if (unmatched > 0)
                {
                    access.AddRemark("Partial Continuity", $"{unmatched} boundary curves do not coincide with naked edges of the surfaces "
                        + "and only constrain the position of the patch.");
                }
            }

            Rhino.Geometry.Brep.CurveConstraint[] interior = CurveBroker.ToRhinoCurves(interiorData?.NonNullItems)
                .Where(c => c != null)
                .Select(c => new Rhino.Geometry.Brep.CurveConstraint(c))
                .ToArray();
            // Unlike Patch, a missing point twig gives null here instead of an empty array, and
            // that null is passed straight to Solve.
            Rhino.Geometry.Brep.PointConstraint[]? interiorPoints = interiorPointData?.NonNullItems
                .Select(p => new Rhino.Geometry.Brep.PointConstraint(p))
                .ToArray();

            Brep? result = VariationalPatching.Solve(access, boundary, interior, interiorPoints, settings);

            if (result != null)
            {
                access.SetItem(0, result);
            }
        }
    }

    /// <summary>
    /// Patches the naked holes of a surface with variational patches, which blend into the surface by matching its continuity
    /// along the edge of the hole.
    /// </summary>
    [IoId("00000000-31b0-41dc-96f4-46be2fdb16b3")]
    [Author("ObleDor")]
    public sealed class PatchHoles : ModularComponent, IPinCushion
    {
        public PatchHoles() : base(new Nomen("Patch Holes", "Patch holes in a surface.",
            "Surface", "Modifier", 2, Rank.Obscure))
        {
        }

        public PatchHoles(IReader reader) : base(reader)
        {
        }

        // Boundaries spanning this much of the surface are considered to form the outer edge of the surface rather than a hole,
        // only used when no points are given to select the holes explicitly.
        private const double OuterEdgeSpan = 0.75;

        protected override void AddInputs(ModularInputAdder inputs)
        {
            // This is the only required input; the continuity, hole points and settings have
            // defaults or may be missing.
            inputs.RegularAdder.AddSurface("Surface", "Sf", "Surface with holes to patch.", Access.Item);

            VariationalPatching.SetIcon(inputs.AddEnum<PatchContinuity>("Continuity", "Cn",
                "Continuity between the patches and the surface.",
                "Constraints", OpenColor.Lime5, PatchContinuity.Tangency), "PatchContinuityOption");

            // Points in this twig choose holes through SelectLoops. When it is missing, the
            // outer-edge heuristic applies instead.
            VariationalPatching.SetIcon(inputs.AddHiddenPoint("Holes", "Ho",
                "Optional points near the holes to patch. If omitted, all holes are patched, except for a longest boundary which spans most of the surface, as that is considered to be the outer edge rather than a hole.",
                "Constraints", OpenColor.Lime6,
                Access.Twig, Requirement.MayBeMissing), "PatchHolesOption");

            // The settings inputs follow three inputs, matching ReadSettings at index 3.
            VariationalPatching.AddSettingsInputs(inputs);
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.RegularAdder.AddSurface("Surface", "Sf", "Surface with patched holes.", Access.Item);
            // The joined surface is emitted as a single item and the individual patches as a twig
            // on a second output.
            outputs.RegularAdder.AddSurface("Patches", "Pa", "Patches covering the holes.", Access.Twig);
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
            access.GetItem(0, out object surface);
            access.GetItem(1, out PatchContinuity continuity);
            access.GetTwig(2, out Twig<Rhino.Geometry.Point3d>? holeData);

            var settings = VariationalPatching.ReadSettings(access, 3);

            // The raw input object is converted to a Brep, and a failed conversion stops
            // processing with an error.
            Brep? brep = SurfaceBroker.ToBrep(surface);

            if (brep == null)
            {
                access.AddError("Invalid Surface", "Surface could not be converted into Rhino compliant geometry.");
                return;
            }

            // NakedLoops returns the closed naked loops, each as an array of edges, and counts the
            // naked boundaries that do not close. Those boundaries only produce a warning;
            // processing continues with the closed loops.
            List<BrepEdge[]> holes = VariationalPatching.NakedLoops(brep, out int selfIntersecting);

            if (selfIntersecting > 0)
            {
                access.AddWarning("Open Boundaries", $"{selfIntersecting} naked boundaries do not form closed loops and cannot be patched.");
            }

            // With no closed loops the input passes through unchanged, and the patches output is
            // left unset.
            if (holes.Count == 0)
            {
                access.SetItem(0, surface);
                return;
            }

            // The hole points are passed as an array, or as null when the input is missing.
            List<BrepEdge[]> selected = SelectLoops(brep, holes, holeData?.NonNullItems.ToArray());

            Rhino.Geometry.Continuity rhinoContinuity = VariationalPatching.ToRhino(continuity);

            var patches = new List<Brep>();

            foreach (BrepEdge[] loop in selected)
            {
                // Every edge of the loop becomes a constraint carrying the chosen continuity, and
                // no interior curves or points are added.
                IEnumerable<Rhino.Geometry.Brep.CurveConstraint> constraints =
                    loop.Select(e => new Rhino.Geometry.Brep.CurveConstraint(e, rhinoContinuity));

                // A loop whose solve returns null is skipped, and the other loops are still
                // patched.
                Brep? patch = VariationalPatching.Solve(access, constraints, null, null, settings);

                if (patch != null)
                {
                    patches.Add(patch);
                }
            }

            // The patches are output before the join, so they are still available when the join
            // later fails.
            access.SetTwig(1, patches.ToArray());

            if (patches.Count == 0)
            {
                access.SetItem(0, surface);
                return;
            }

            // The original Brep is appended after the patches, and all of them are joined with the
            // settings' distance and angle tolerances.
            Brep[]? joined = Brep.JoinBreps(patches.Append(brep), settings.Tolerance, settings.AngleToleranceRadians);

            // When the join fails completely, an error is raised but the original surface is still
            // output.
            if (joined == null || joined.Length == 0)
            {
                access.AddError("Failed Join", "The patches could not be joined to the surface.");
                access.SetItem(0, surface);
                return;
            }

            // Only the piece with the largest area is kept, and a piece whose area cannot be
            // computed counts as 0. For example, pieces of area 10 and 2 keep the area-10 piece.
            if (joined.Length > 1)
            {
                access.AddError("Failed Join", "Not all patches could be joined to the surface. Only the largest joined piece is outputted.");
                Brep largest = joined.Select(b => (Brep: b, Area: AreaMassProperties.Compute(b)?.Area ?? 0.0)).OrderByDescending(p => p.Area).First().Brep;
                joined = [largest];
            }

            access.SetItem(0, joined[0]);
        }

        /// <summary>
        /// Selects which naked loops to patch. If points are given each picks the loop nearest to it,
        /// otherwise every loop is selected except a longest boundary which spans most of the surface.
        /// </summary>
        private static List<BrepEdge[]> SelectLoops(Brep brep, List<BrepEdge[]> loops, Point3d[]? points)
        {
            // Each point picks the loop with the smallest LoopDistance, and the strict comparison
            // makes the earlier loop win a tie. The set removes duplicates, so two points near the
            // same hole patch it only once. The result is sorted by loop index, so it follows the
            // loop order rather than the point order.
            if (points is { Length: > 0 })
            {
                var selected = new HashSet<int>();

                foreach (Point3d point in points)
                {
                    int best = -1;
                    double bestDistance = double.MaxValue;

                    for (int i = 0; i < loops.Count; i++)
                    {
                        double distance = VariationalPatching.LoopDistance(loops[i], point);

                        if (distance < bestDistance)
                        {
                            bestDistance = distance;
                            best = i;
                        }
                    }

                    if (best >= 0)
                    {
                        selected.Add(best);
                    }
                }

                return selected.OrderBy(i => i).Select(i => loops[i]).ToList();
            }

            // A single loop is always patched, even if it is the outer edge.
            if (loops.Count == 1)
            {
                return loops;
            }

            // The longest loop is found by LoopLength. Ties keep the earlier loop, and if every
            // length is 0 the first loop stays selected.
            int longest = 0;
            double longestLength = 0;

            for (int i = 0; i < loops.Count; i++)
            {
                double length = VariationalPatching.LoopLength(loops[i]);

                if (length > longestLength)
                {
                    longestLength = length;
                    longest = i;
                }
            }

            // The longest loop's extent is the union of its edges' bounding boxes, and it is
            // compared against the whole Brep's box.
            var extent = BoundingBox.Empty;

            foreach (BrepEdge edge in loops[longest])
            {
                extent.Union(((GeometryBase)edge).GetBoundingBox(true));
            }

            BoundingBox box = ((GeometryBase)brep).GetBoundingBox(true);

            // For example, with a Brep diagonal of 10, a loop extent of 7 is below the 7.5
            // threshold, so every loop is patched; an extent of 8 excludes the longest loop as the
            // outer edge.
            if (extent.Diagonal.Length < OuterEdgeSpan * box.Diagonal.Length)
            {
                return loops;
            }

            return loops.Where((_, i) => i != longest).ToList();
        }
    }
}
