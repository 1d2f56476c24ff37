/*
 * Provides the shared machinery of the variational patch components: the hidden settings inputs
 * and their reading into a VariationalPatchSettings, a solve that reports problems, and discovery
 * of boundaries from the naked edges of neighbouring breps. ReadSettings reads seven consecutive
 * inputs starting at a given index, so a component must add them through AddSettingsInputs and
 * pass the index of the first. Solve runs SolveQuietly, counts incompatible corners only when
 * tangency or curvature is missed, then hands everything to Report. BoundaryConstraints uses
 * FindCoincidentEdge to turn curves lying on naked edges into edge constraints with the requested
 * continuity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;
using static Rhino.Geometry.Brep;

namespace SurfaceComponents.Freeform
{
    /// <summary>
    /// Shared inputs, reading and reporting for the variational patch components.
    /// </summary>
    internal static class VariationalPatching
    {
        #region Inputs

        /// <summary>
        /// Add the (hidden) settings inputs shared by the variational patch components.
        /// </summary>
        internal static void AddSettingsInputs(ModularInputAdder inputs)
        {
            // The seven inputs added here are read back by position in ReadSettings, so reordering
            // or inserting one here must be mirrored there.
            inputs.AddHiddenEnum<PatchMethod>(
                "Method", "Mt", "Patch domain method.",
                "Method", OpenColor.Blue5, PatchMethod.Molded);

            IntegerParameter spans = inputs.AddHiddenInteger(
                "Spans", "Sp",
                "Initial number of spans in both directions. More spans are added automatically where needed.",
                "Shape", OpenColor.Lime5);
            spans.Hint = new(8, 1, 50);
            spans.Set(8);
            SetIcon(spans, "PatchSpansOption");

            IntegerParameter degree = inputs.AddHiddenInteger(
                "Degree", "Dg",
                "Degree of the patch surface in both directions.",
                "Shape", OpenColor.Lime6);
            degree.Hint = new(5, 2, 7);
            degree.Set(5);
            SetIcon(degree, "PatchDegreeOption");

            NumberParameter bending = inputs.AddHiddenNumber(
                "Bending", "Bn",
                "Balance between minimising the change in bending (zero) and the bending itself (one). Zero yields the smoothest and fastest patches.",
                "Shape", OpenColor.Lime7);
            bending.Hint = new(2, 0m, 0m, 1m);
            bending.Set(0.0);
            SetIcon(bending, "PatchBendingOption");

            AngleParameter rotation = inputs.AddHiddenAngle(
                "Rotation", "Rt",
                "Rotation of the patch uv directions.",
                "Shape", OpenColor.Lime8);
            rotation.Set(Angle.FromDegrees(0.0));
            SetIcon(rotation, "PatchRotationOption");

            // The initial surface may be left empty; ReadSettings then skips it along with
            // Preserve.
            inputs.AddHiddenSurface(
                "Initial", "Is",
                "Optional non-rational surface to start the patch from.",
                "Initial", OpenColor.Cyan5, Access.Item, Requirement.MayBeMissing);

            BooleanParameter preserve = inputs.AddHiddenBoolean(
                "Preserve", "Pe",
                "If true, the boundary of the initial surface is kept fixed.",
                "Initial", OpenColor.Cyan6);
            preserve.Set(false);
        }

        /// <summary>
        /// Assign the named icon to a parameter.
        /// </summary>
        internal static void SetIcon(IParameter parameter, string icon)
        {
            ((IDocumentObject)parameter).CustomValues.Set("__icon", icon);
        }

        /// <summary>
        /// Read the settings inputs and assemble the patch settings.
        /// </summary>
        internal static VariationalPatchSettings ReadSettings(IDataAccess access, int first)
        {
            // Indices first+0 through first+6 follow the order Method, Spans, Degree, Bending,
            // Rotation, Initial, Preserve used in AddSettingsInputs.
            access.GetItem(first + 0, out PatchMethod method);
            access.GetItem(first + 1, out int spans);
            access.GetItem(first + 2, out int degree);
            access.GetItem(first + 3, out double bending);
            access.GetItem(first + 4, out Angle rotation);
            // Only the initial surface records whether it was present, since it is the one input
            // that may be missing.
            bool hasInitial = access.GetItem(first + 5, out object initial);
            access.GetItem(first + 6, out bool preserve);

            // Each value is passed by reference together with its allowed range: spans 1 to 100,
            // degree 2 to 7, bending 0 to 1.
            access.RectifyDomain(ref spans, (1, 100), "spans");
            access.RectifyDomain(ref degree, (2, 7), "degree");
            access.RectifyDomain(ref bending, (0.0, 1.0), "bending");

            access.GetTolerance(out double linear);
            Angle angular = default;
            access.GetTolerance(out angular);

            // One span count and one degree serve both directions, and the two bending weights add
            // to one: a Bending of 0.3 gives RocBending 0.7, and the default 0 gives RocBending 1.
            // The method is cast straight to RhinoVariationalDomain, so PatchMethod values must
            // share its numbering.
            VariationalPatchSettings settings = new()
            {
                Tolerance = linear,
                InternalTolerance = linear,
                AngleToleranceRadians = angular.Radians,
                Domain = (RhinoVariationalDomain)method,
                SpanCountU = spans,
                SpanCountV = spans,
                DegreeU = degree,
                DegreeV = degree,
                Bending = bending,
                RocBending = 1.0 - bending,
                UVRotation = rotation.Radians,
                MaxRefinements = 5,
            };

            // An initial surface is used only when it converts to a NURBS surface that is not
            // rational; otherwise a warning is added and Preserve is ignored too, since
            // PreserveEdges is set only alongside InitialSurface.
            if (hasInitial && !(initial is null))
            {
                Surface surface = SurfaceBroker.ToSurface(initial, out string? reason);
                Rhino.Geometry.NurbsSurface nurbs = surface?.ToNurbsSurface();
                if (nurbs is null)
                {
                    access.AddWarning("Invalid Initial Surface", reason ?? "The initial surface could not be converted into a Rhino surface.");
                }
                else if (nurbs.IsRational)
                {
                    access.AddWarning("Rational Initial Surface", "The initial surface must not be rational and will be ignored.");
                }
                else
                {
                    settings.InitialSurface = nurbs;
                    settings.PreserveEdges = preserve;
                }
            }

            return settings;
        }

        /// <summary>
        /// Convert a patch continuity to the Rhino curve constraint continuity.
        /// </summary>
        internal static Continuity ToRhino(PatchContinuity continuity) => continuity switch
        {
            PatchContinuity.Tangency => Continuity.G1_continuous,
            PatchContinuity.Curvature => Continuity.G2_continuous,
            _ => Continuity.C0_continuous,
        };

        #endregion

        #region Solving

        /// <summary>
        /// Solve the patch, registering errors and warnings and, when needed, cancelling and progress.
        /// </summary>
        internal static Brep Solve(IDataAccess access, IEnumerable<CurveConstraint> boundary, IEnumerable<CurveConstraint>? interior, IEnumerable<PointConstraint>? points, VariationalPatchSettings settings)
        {
            // The boundary is materialised once because it is enumerated twice: by the solver and,
            // when continuity is missed, by the corner check.
            CurveConstraint[] constraints = boundary.ToArray();
            Brep? patch = SolveQuietly(access, constraints, interior, points, settings, out var results);

            // Where tangency or curvature is not met, count the corners at which the adjacent
            // surfaces cannot both be matched, so the violation is reported under that cause.
            int incompatibleCorners = 0;
            // The corner count only refines the tangency and curvature warnings, so it is computed
            // only when a patch exists and one of them failed.
            if (patch is not null && results is not null && (results.G1 == false || results.G2 == false))
            {
                incompatibleCorners = IncompatibleCorners(constraints, settings.Tolerance, settings.AngleToleranceRadians);
            }

            Report(access, patch, results, settings, incompatibleCorners);
            return patch;
        }

        /// <summary>
        /// Solve the patch without reporting, supporting cancelling and progress.
        /// </summary>
        internal static Brep? SolveQuietly(IDataAccess access, IEnumerable<CurveConstraint> boundary, IEnumerable<CurveConstraint>? interior, IEnumerable<PointConstraint>? points, VariationalPatchSettings settings, out VariationalPatchResult results)
        {
            Progress<double> progress = new();
            // Each reported fraction is scaled to a whole percentage by truncation, so 0.375
            // becomes 37.
            progress.ProgressChanged += (_, fraction) => access.SetProgress((int)(100.0 * fraction));

            // Missing interior curves and points are replaced by empty arrays, and the solution's
            // token lets the solve be cancelled.
            return Brep.CreateVariationalPatch(
                boundary, interior ?? Array.Empty<CurveConstraint>(), points ?? Array.Empty<PointConstraint>(), settings,
                access.Iterations == 1, access.Solution.Token, progress, out results);
        }

        /// <summary>
        /// Register the errors and warnings of a patch solve.
        /// </summary>
        internal static void Report(IDataAccess access, Brep? patch, VariationalPatchResult? results, VariationalPatchSettings settings, int incompatibleCorners)
        {
            // Without results only a missing patch is reported; a patch returned without results
            // passes with no message.
            if (results is null)
            {
                if (patch is null)
                {
                    access.AddError("Patch Failure", "The patch could not be created for unknown reasons.");
                }
                return;
            }

            // The solver's warning is added even when the patch also failed, ahead of the error
            // below.
            if (!string.IsNullOrWhiteSpace(results.Warning))
            {
                access.AddWarning("Patch Warning", results.Warning!.Trim());
            }

            if (patch is null)
            {
                string reason = string.IsNullOrWhiteSpace(results.Error) ? "The patch could not be created for unknown reasons." : results.Error!.Trim();
                if (settings.Domain == RhinoVariationalDomain.MultiBlend)
                {
                    reason += " Note that the MultiBlend method only works for boundaries with corners.";
                }
                access.AddError("Patch Failure", reason);
                return;
            }

            // Position and interior failures are independent warnings; tangency and curvature
            // below share one suffix.
            if (results.G0 == false)
            {
                access.AddWarning("Position Not Met", "The patch does not coincide with the boundary within tolerance.");
            }

            if (results.G0Int == false)
            {
                access.AddWarning("Interior Not Met", "The patch does not pass through all interior curves within tolerance.");
            }

            // With incompatible corners the suffix blames the geometry, so 3 corners gives "At 3
            // corners the adjacent surfaces meet at an angle…"; with none it suggests more spans
            // instead.
            string imcompatible = incompatibleCorners switch
            {
                1 => " At one corner the adjacent surfaces meet at an angle, so no patch can be tangent to both there.",
                > 1 => $" At {incompatibleCorners} corners the adjacent surfaces meet at an angle, so no patch can be tangent to both there.",
                _ => string.Empty,
            };
            string suffix = incompatibleCorners > 0 ? imcompatible : " More spans may help.";

            if (results.G1 == false)
            {
                access.AddWarning("Tangency Not Met", "The patch is not tangent to the adjacent surfaces within the angle tolerance." + suffix);
            }

            if (results.G2 == false)
            {
                access.AddWarning("Curvature Not Met", "The patch does not match the curvature of the adjacent surfaces." + suffix);
            }
        }

        /// <summary>
        /// Count the boundary corners shared by two boundary curves where the adjacent surfaces
        /// meet at an angle, so no patch can be tangent to both there.
        /// </summary>
        internal static int IncompatibleCorners(CurveConstraint[] boundary, double tolerance, double angleTolerance)
        {
            // Each unordered pair of boundary curves is visited once, and a pair sharing both
            // ends, such as two arcs forming a closed loop, can contribute two corners.
            int count = 0;
            for (int i = 0; i < boundary.Length; i += 1)
            {
                for (int j = i + 1; j < boundary.Length; j += 1)
                {
                    foreach (Point3d corner in SharedEnds(boundary[i].Curve, boundary[j].Curve, tolerance))
                    {
                        if (!IsCompatibleCorner(boundary[i], boundary[j], corner, angleTolerance))
                        {
                            count += 1;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// The ends of the first curve that coincide with an end of the second, within tolerance.
        /// </summary>
        static IEnumerable<Point3d> SharedEnds(Curve a, Curve b, double tolerance)
        {
            // Only the ends of a are yielded, so a corner is found once per pair; an end matching
            // either end of b within tolerance counts.
            foreach (Point3d point in new[] { a.PointAtStart, a.PointAtEnd })
            {
                if (point.DistanceTo(b.PointAtStart) <= tolerance || point.DistanceTo(b.PointAtEnd) <= tolerance)
                {
                    yield return point;
                }
            }
        }

        /// <summary>
        /// Whether two surfaces meeting at a corner can both be tangent to a common curve there,
        /// judged by the planes they are constrained to contain at the corner.
        /// </summary>
        static bool IsCompatibleCorner(CurveConstraint a, CurveConstraint b, Point3d corner, double angleTolerance)
        {
            Vector3d normalA = ConstrainedNormal(a, corner);
            Vector3d normalB = ConstrainedNormal(b, corner);

            // LineAngle ignores normal direction, so normals at 175 degrees to each other count as
            // 5 degrees apart.
            if (normalA.IsValid && normalB.IsValid)
            {
                // Both tangent: a common tangent exists when their planes are not transverse.
                return LineAngle(normalA, normalB) <= angleTolerance;
            }
            // With B position only, B's tangent must lie in A's tangent plane, about 90 degrees
            // from A's normal: a tangent at 89.5 degrees deviates by 0.5 degrees, roughly 0.0087
            // radians, which is compared with the tolerance.
            if (normalA.IsValid)
            {
                // Only A is tangent, so the other one has to be tangent to A's plane as well.
                Vector3d tangentB = TangentAt((Curve)b.Curve, corner);
                return Math.Abs(MathHalfPi - LineAngle(normalA, tangentB)) <= angleTolerance;
            }
            if (normalB.IsValid)
            {
                Vector3d tangentA = TangentAt(a.Curve, corner);
                return Math.Abs(MathHalfPi - LineAngle(normalB, tangentA)) <= angleTolerance;
            }
            // Neither side imposes a tangent plane, so nothing can conflict at this corner.
            return true;
        }

        /// <summary>
        /// The normal of the surface a boundary edge constrains the patch to be tangent to, at a point on that edge.
        /// </summary>
        static Vector3d ConstrainedNormal(CurveConstraint constraint, Point3d point)
        {
            // Plain curves, position-only continuity, edges without faces and failed projections
            // all return Unset, which IsCompatibleCorner treats as imposing no tangent plane.
            if (constraint.Curve is not BrepEdge edge)
            {
                return Vector3d.Unset;
            }
            if (constraint.Continuity == Continuity.C0_continuous || constraint.Continuity == Continuity.C0_locus_continuous)
            {
                return Vector3d.Unset; // Position only.
            }

            int[] faces = edge.AdjacentFaces();
            if (faces is null || faces.Length == 0)
            {
                return Vector3d.Unset;
            }

            // The first adjacent face is used, which for a naked edge is its only face; the point
            // is projected onto it to get the normal there.
            Surface surface = edge.Brep.Faces[faces[0]];
            if (!surface.ClosestPoint(point, out double u, out double v))
            {
                return Vector3d.Unset;
            }
            return surface.NormalAt(u, v);
        }

        /// <summary>
        /// The tangent a curve has at the end of it nearest the given point.
        /// </summary>
        static Vector3d TangentAt(Curve curve, Point3d point)
        {
            // Ties go to the start, for instance on a closed curve whose ends coincide.
            return point.DistanceToSquared(curve.PointAtStart) <= point.DistanceToSquared(curve.PointAtEnd)
                ? curve.TangentAtStart
                : curve.TangentAtEnd;
        }

        /// <summary>
        /// The angle between two lines, in the range zero to half pi.
        /// </summary>
        static double LineAngle(Vector3d a, Vector3d b)
        {
            // VectorAngle gives 0 to pi; folding the upper half treats a line and its reverse
            // alike, so 170 degrees becomes 10.
            double angle = Vector3d.VectorAngle(a, b);
            return Math.Min(angle, Math.PI - angle);
        }

        const double MathHalfPi = Math.PI / 2.0;

        #endregion

        #region Boundary discovery

        /// <summary>
        /// The naked edges of a brep, grouped into closed loops of curves.
        /// </summary>
        internal static List<BrepEdge[]> NakedLoops(Brep brep, out int openChains)
        {
            openChains = 0;

            // Only naked edges, those with a single adjacent face, take part in the loops.
            List<BrepEdge> naked = new();
            foreach (BrepEdge edge in brep.Edges)
            {
                if (edge.Valence == EdgeAdjacency.Naked)
                {
                    naked.Add(edge);
                }
            }

            // Each vertex maps to the naked edges touching it, normally two on a manifold
            // boundary; an edge whose ends share one vertex is listed twice there.
            Dictionary<int, List<int>> atVertex = new();
            void Register(int vertex, int index)
            {
                if (!atVertex.TryGetValue(vertex, out List<int>? list))
                {
                    atVertex[vertex] = list = new(2);
                }
                list.Add(index);
            }
            for (int i = 0; i < naked.Count; i += 1)
            {
                Register(naked[i].StartVertex.VertexIndex, i);
                Register(naked[i].EndVertex.VertexIndex, i);
            }

            bool[] consumed = new bool[naked.Count];
            List<BrepEdge[]> loops = new();
            // Every edge is consumed at most once, so each starts at most one walk, and edges on a
            // walk that fails to close are not reused by later walks.
            for (int start = 0; start < naked.Count; start += 1)
            {
                if (consumed[start]) { continue; }
                consumed[start] = true;

                List<BrepEdge> loop = new() { naked[start] };
                int first = naked[start].StartVertex.VertexIndex;
                int vertex = naked[start].EndVertex.VertexIndex;
                // The walk leaves each vertex by the first unconsumed edge listed there, which at
                // a vertex with more than two naked edges depends on edge order; an edge starting
                // and ending at the same vertex is a loop of one at once.
                while (vertex != first)
                {
                    int next = -1;
                    // The lookup cannot miss, since vertex is always an endpoint of a registered
                    // naked edge.
                    foreach (int candidate in atVertex[vertex])
                    {
                        if (!consumed[candidate])
                        {
                            next = candidate;
                            break;
                        }
                    }
                    if (next < 0)
                    {
                        break; // The chain does not close here.
                    }
                    consumed[next] = true;
                    loop.Add(naked[next]);
                    int a = naked[next].StartVertex.VertexIndex;
                    // Edges are not assumed to run along the loop; the far end is whichever end
                    // differs from the vertex just reached.
                    vertex = a == vertex ? naked[next].EndVertex.VertexIndex : a;
                }

                if (vertex == first)
                {
                    loops.Add(loop.ToArray());
                }
                else
                {
                    // A chain that stops before returning to its first vertex is not returned and
                    // reaches callers only through openChains.
                    openChains += 1;
                }
            }
            return loops;
        }

        /// <summary>
        /// The total length of a loop.
        /// </summary>
        internal static double LoopLength(BrepEdge[] loop) => loop.Sum(e => e.GetLength());

        /// <summary>
        /// The distance from a loop to a point.
        /// </summary>
        internal static double LoopDistance(BrepEdge[] loop, Point3d point)
        {
            // Stays double.MaxValue when the loop is empty or no edge finds a closest point.
            double distance = double.MaxValue;
            foreach (BrepEdge edge in loop)
            {
                if (edge.ClosestPoint(point, out double t))
                {
                    distance = Math.Min(distance, point.DistanceTo(edge.PointAt(t)));
                }
            }
            return distance;
        }

        /// <summary>
        /// The naked edge that a curve runs along, or null.
        /// </summary>
        internal static BrepEdge? FindCoincidentEdge(Curve curve, IList<BrepEdge> nakedEdges, double tolerance)
        {
            Point3d start = curve.PointAtStart;
            Point3d end = curve.PointAtEnd;
            // Samples at 25, 50 and 75 percent of arc length are taken once and reused against
            // every candidate edge.
            Point3d[] samples = new[] { 0.25, 0.5, 0.75 }.Select(f => curve.PointAtNormalizedLength(f)).ToArray();

            // The fast, possibly oversized box inflated by the tolerance rejects distant edges
            // cheaply; an edge whose ends fall outside it cannot match anyway.
            BoundingBox box = curve.GetBoundingBox(accurate: false);
            box.Inflate(tolerance);

            foreach (BrepEdge edge in nakedEdges)
            {
                if (!box.Contains(edge.PointAtStart) || !box.Contains(edge.PointAtEnd))
                {
                    continue;
                }
                // Either orientation is accepted, so an edge running opposite to the curve still
                // matches.
                bool forward = start.DistanceTo(edge.PointAtStart) <= tolerance && end.DistanceTo(edge.PointAtEnd) <= tolerance;
                bool reversed = start.DistanceTo(edge.PointAtEnd) <= tolerance && end.DistanceTo(edge.PointAtStart) <= tolerance;
                if (!forward && !reversed)
                {
                    continue;
                }

                // The ends can coincide while the curves bulge apart in between.
                bool along = true;
                foreach (Point3d sample in samples)
                {
                    if (!edge.ClosestPoint(sample, out double t) || sample.DistanceTo(edge.PointAt(t)) > tolerance)
                    {
                        along = false;
                        break;
                    }
                }
                if (along)
                {
                    // The first edge passing all checks wins, in the order of the list.
                    return edge;
                }
            }
            return null;
        }

        /// <summary>
        /// Build the boundary of a patch from curves and the naked edges of neighbouring
        /// surfaces, so that the patch meets them with the requested continuity.
        /// </summary>
        internal static List<CurveConstraint> BoundaryConstraints(IEnumerable<Curve> curves, IEnumerable<Brep>? neighbours, Continuity continuity, double tolerance, out int matched, out int unmatched)
        {
            matched = 0;
            unmatched = 0;

            // Naked edges of all neighbours are pooled, so a curve can match an edge of any of
            // them; null neighbours are skipped.
            List<BrepEdge> nakedEdges = new();
            if (neighbours is not null)
            {
                foreach (Brep? neighbour in neighbours)
                {
                    if (neighbour is null) { continue; }
                    foreach (BrepEdge edge in neighbour.Edges)
                    {
                        if (edge.Valence == EdgeAdjacency.Naked)
                        {
                            nakedEdges.Add(edge);
                        }
                    }
                }
            }

            List<CurveConstraint> boundary = new();
            foreach (Curve? given in curves)
            {
                if (given is null) { continue; }
                // Without neighbouring edges every curve becomes a plain constraint and neither
                // count changes.
                if (nakedEdges.Count == 0)
                {
                    boundary.Add(new(given));
                    continue;
                }

                BrepEdge? edge = FindCoincidentEdge(given, nakedEdges, tolerance);
                if (edge is not null)
                {
                    boundary.Add(new(edge, continuity));
                    matched += 1;
                    continue;
                }

                // Split curves follow the neighbouring surfaces edge by edge.
                Curve[]? pieces = given.DuplicateSegments();
                // A curve with fewer than two segments is retried whole, and then counts as
                // unmatched if it still finds no edge.
                if (pieces is null || pieces.Length < 2)
                {
                    pieces = new[] { given };
                }
                foreach (Curve piece in pieces)
                {
                    edge = FindCoincidentEdge(piece, nakedEdges, tolerance);
                    if (edge is not null)
                    {
                        boundary.Add(new(edge, continuity));
                        matched += 1;
                    }
                    else
                    {
                        boundary.Add(new(piece));
                        unmatched += 1;
                    }
                }
            }
            return boundary;
        }
        #endregion
    }
}
