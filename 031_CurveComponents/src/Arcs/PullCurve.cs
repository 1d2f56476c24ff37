/*
 * Pulls an input curve onto a mesh, or onto a surface-like input turned into a Brep, and returns
 * the pulled pieces with a parallel list of face indices. Process picks the path: a mesh gets one
 * pull for the whole mesh, and a Brep is pulled face by face. For SubD input, pieces are also
 * grouped per SubD face and passed to JoinPieces, which fills gaps with Bridge and tidies knots
 * with SmoothJoins. When the nearest option is on, TrimOccluded drops parts whose sightline back
 * to the original curve is blocked, using IsVisible and the bisection in FindVisibilityTransition.
 * The helpers are static and share no state, and tolerance is passed through to each of them.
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
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Rhino.Runtime;

namespace CurveComponents.Arcs;

[Author("ObleDor")]
[IoId("00000000-adca-48d7-90ab-ba3691e15e48")]
public sealed class PullCurve : Component, IPinCushion
{
    public PullCurve()
        : base(new Nomen("Pull Curve", "Pull a curve ontoa a surface.", "Curve", "Freeform", 30, Rank.Obscure)) { }

    public PullCurve(IReader reader)
        : base(reader) { }

    /// <summary>
    /// The defaults give a short line above a radius-5 sphere centred at (0,0,-5), so the component
    /// produces output without any wiring. Input 1 is also switched to accept meshes, which is what
    /// lets Process receive a Mesh through the `surface as Mesh` cast.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
        inputs
            .AddCurve("Curve", "Cr", "Curve to pull.", Access.Item, Requirement.MustExist)
            .Set(new Line(-3, 0, 0, 3, 1, 0));
        inputs
            .AddSurface("Surface", "Sf", "Surface to pull onto.", Access.Item, Requirement.MustExist)
            .Set(new Sphere(new Point3d(0, 0, -5), 5));
        inputs
            .AddBoolean("Nearest", "Nr", "If true, pulled curve segments are trimmed when they are occluded by surfaces in between them and the original curve.", Access.Item, Requirement.MustExist)
            .Set(true);

        ((SurfaceParameter)inputs[1]).AcceptMeshes = true;
    }

    /// <summary>
    /// Both twigs are filled in step, so the n-th index belongs to the n-th curve; the mesh path
    /// reports index 0 for every piece.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddCurve("Curves", "Cr", "Pulled curve segments.", Access.Twig);
        outputs.AddInteger("Indices", "Ix", "The face index linked to each pulled segment.", Access.Twig);
    }

    /// <summary>
    /// The only pin yielded is the absolute tolerance pin; Process reads the tolerance with
    /// GetTolerance.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
        get { yield return AbsoluteTolerancePin.Id; }
    }

    /// <summary>
    /// An unconvertible curve or surface adds an error and returns before either output is set.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
        // Get inputs
        access.GetItemWithCurveAssistant(0, out object? geometry, out ICurveAssistant? curveAssist);
        access.GetItem(1, out object? surface);
        access.GetItem(2, out bool findNearest);
        access.GetTolerance(out double tolerance);

        // Convert curve
        var curve = curveAssist!.ConvertToRhinoCurve(geometry);
        if (curve == null)
        {
            access.AddError("Invalid Curve", "Curve could not be converted into a Rhino compliant type.");
            return;
        }

        // Convert surface
        Mesh? mesh = surface as Mesh;
        // Past this block exactly one of mesh and brep is non-null, which the branch on brep below
        // relies on.
        Brep? brep = null;
        if (mesh is null)
        {
            mesh = null;
            var surfaceAssist = TypeAssistantServer.FindSurfaceAssistant(surface);
            if (surfaceAssist is null)
            {
                access.AddError("Invalid Surface", "Pulling surface is not a Rhino compliant surface type.");
                return;
            }
            // SubDs are converted with unpacked options rather than through the generic assistant;
            // the face loop later reads ProxyBrepSubDFaceId from these Brep faces to map them back
            // to SubD faces.
            if (surface is SubD subd)
            {
                brep = subd.ToBrep(SubDToBrepOptions.DefaultUnpacked);
            }
            else
            {
                brep = surfaceAssist.ConvertToBrep(surface);
            }
            if (brep is null)
            {
                access.AddError("Invalid Surface", "Surface could not be converted into a Rhino compliant type.");
                return;
            }
        }

        // Pull curve
        var pulled = new List<Curve>();
        var indices = new List<int>();

        if (brep is null && mesh is not null)
        {
            // Simple case single mesh surface
            var crv = curve.PullToMesh(mesh, tolerance);
            if (crv is not null)
            {
                if (findNearest)
                {
                    // Face and brep are null here, so IsVisible takes its mesh branch.
                    var frags = TrimOccluded(curve, crv, null, mesh, null, tolerance);
                    if (!frags.IsNullOrEmpty())
                    {
                        foreach (var fragment in frags)
                        {
                            pulled.Add(fragment);
                            indices.Add(0);
                        }
                    }
                }
                else
                {
                    pulled.Add(crv);
                    indices.Add(0);
                }
            }
        }
        else
        {
            // SubD pieces are buffered per SubD face so that several Brep faces belonging to one
            // SubD face can be joined afterwards; ordinary Brep pieces are emitted directly.
            var isSubD = surface is SubD;
            var id2frag = new Dictionary<int, List<Curve>>();
            // ids keeps SubD face ids in first-seen order, which gives a stable output order
            // independent of dictionary enumeration.
            var ids = new List<int>();

            foreach (var face in brep!.Faces)
            {
                // Pull on face
                var frags = curve.PullToBrepFace(face, tolerance);
                if (frags.IsNullOrEmpty())
                {
                    continue;
                }

                // Simplify input face id if pulling onto SubD
                var index = face.FaceIndex;
                // A proxy id of 0 leaves the Brep face index in place.
                if (isSubD && face.ProxyBrepSubDFaceId > 0)
                {
                    index = (int)face.ProxyBrepSubDFaceId;
                }

                var segments = new List<Curve>();

                foreach (var frag in frags)
                {
                    // Skip sliver curves
                    if (IsSliver(frag))
                    {
                        continue;
                    }
                    if (findNearest)
                    {
                        // The whole brep is passed so that faces other than this one can occlude
                        // the fragment.
                        var followers = TrimOccluded(curve, frag, face, null, brep, tolerance);
                        if (!followers.IsNullOrEmpty())
                        {
                            segments.AddRange(followers);
                        }
                    }
                    else
                    {
                        segments.Add(frag);
                    }
                }

                if (isSubD)
                {
                    // A later Brep face mapped to the same SubD face appends to the existing list
                    // and is not added to ids again.
                    if (id2frag.TryGetValue(index, out List<Curve>? prev))
                    {
                        prev.AddRange(segments);
                    }
                    else
                    {
                        id2frag.Add(index, segments);
                        ids.Add(index);
                    }
                }
                else
                {
                    foreach (var segment in segments)
                    {
                        pulled.Add(segment);
                        indices.Add(index);
                    }
                }
            }

            if (isSubD)
            {
                foreach (var id in ids)
                {
                    // The brep is passed as occluder only when trimming is on, so bridges are then
                    // also rejected where they would be hidden.
                    foreach (var segment in JoinPieces(id2frag[id], (uint)id, curve, (SubD)surface!, findNearest ? brep : null, tolerance))
                    {
                        pulled.Add(segment);
                        indices.Add(id);
                    }
                }
            }
        }

        // Output
        access.SetTwig(0, Garden.TwigFromList(pulled, null, null));
        access.SetTwig(1, Garden.TwigFromList(indices, null, null));
    }

    /// <summary>
    /// Check if a pulled curve is a sliver.
    /// </summary>
    private static bool IsSliver(Curve? pulled)
    {
        // Null and invalid curves count as slivers too, so they are dropped along with curves
        // whose domain has zero length.
        if (pulled is not null && pulled.IsValid)
        {
            return pulled.Domain.Length <= 0;
        }
        return true;
    }

    /// <summary>
    /// Join pieces of a curve together.
    /// </summary>
    private static Curve[] JoinPieces(List<Curve> pieces, uint faceId, Curve original, SubD subd, Brep? occluder, double tolerance)
    {
        if (pieces.Count == 0)
        {
            return [];
        }

        // Sorting by domain start orders the pieces along the original curve. Bridge reads the gap
        // between one piece's domain end and the next piece's start as a parameter range on the
        // original curve and samples it there.
        pieces.Sort((a, b) => a.Domain.Min.CompareTo(b.Domain.Min));
        var segments = new List<Curve> { pieces[0] };

        // At the start of each pass segments[^1] is the previous piece, because every pass ends by
        // appending pieces[i]; a bridge, when one is built, goes between them.
        for (int i = 1; i < pieces.Count; i++)
        {
            var bridge = Bridge(segments[^1], pieces[i], faceId, original, subd, occluder, tolerance);
            if (bridge != null)
            {
                segments.Add(bridge);
            }
            segments.Add(pieces[i]);
        }

        // A single segment is returned as is. Otherwise JoinCurves merges what touches within
        // tolerance, possibly into several curves, and a null or empty result falls back to the
        // unjoined segments.
        Curve[] joined = segments.Count == 1 ? segments.ToArray() : Curve.JoinCurves(segments, tolerance, true);
        if (joined.IsNullOrEmpty())
        {
            return segments.ToArray();
        }

        for (int i = 0; i < joined.Length; i++)
        {
            // Polycurves with several segments are exploded so SmoothJoins can reparameterize each
            // segment; a null from SmoothJoins keeps the joined curve.
            Curve[] curves = joined[i] is PolyCurve poly && poly.SegmentCount > 1
                ? poly.Explode()
                : [joined[i]];

            joined[i] = SmoothJoins(curves, subd, tolerance) ?? joined[i];
        }

        return joined;
    }

    /// <summary>
    /// Make an interpolation between two curves meeting at a seam so that they flow into each other nicely.
    /// </summary>
    private static Curve? Bridge(Curve before, Curve after, uint faceId, Curve original, SubD subd, Brep? occluder, double tolerance)
    {
        // Check if interpolation between the curves is needed
        double s0 = before.Domain.Max;
        double s1 = after.Domain.Min;
        // No bridge is built when the pieces overlap or abut in parameter, or when they already
        // meet within tolerance.
        if (s1 <= s0 || before.PointAtEnd.DistanceTo(after.PointAtStart) <= tolerance)
        {
            return null;
        }

        // Generate points on pulled curve from parameter values between end parameters of the two input curves
        var points = new Point3d[15];
        // This samples 15 interior points at fractions i/16 of the gap; for s0 = 2 and s1 = 4 they
        // run 2.125, 2.25, up to 3.875.
        for (int i = 1; i < 16; ++i)
        {
            points[i - 1] = original.PointAt(s0 + (s1 - s0) * i / 16);
        }

        // Project sample points onto SubD surface
        var bbox = subd.GetBoundingBox(false);
        // The search distance is the diagonal of the combined bounding box, so the search reaches
        // from any sample to the SubD.
        bbox.Union(original.GetBoundingBox(false));

        subd.ClosestPoints(points, out Point3d[] surfacePoints, out SubDComponentParameter[] components, bbox.Diagonal.Length);
        if (surfacePoints == null || surfacePoints.Length != points.Length || components == null || components.Length != points.Length)
        {
            return null;
        }

        var verts = new List<Point3d> { before.PointAtEnd };
        for (int i = 0; i < points.Length; ++i)
        {
            var pt = components[i];
            // Every projected point must land on the same SubD face as the pieces; the active face
            // id stands in for non-face components. One stray point rejects the whole bridge.
            uint faceIndex = pt.IsFaceParameter ? pt.ComponentId : pt.ActiveFaceId;
            if (!surfacePoints[i].IsValid || faceIndex != faceId)
            {
                return null;
            }
            // With an occluder, points within 10 times tolerance of the Brep are tested for
            // visibility from the original curve, and an edge hit uses its first adjacent face.
            // One hidden point rejects the bridge.
            if (occluder != null && occluder.ClosestPoint(surfacePoints[i], out Point3d normal, out ComponentIndex ci, out _, out _, 10 * tolerance, out _))
            {
                BrepFace? face = null;
                if (ci.ComponentIndexType == ComponentIndexType.BrepFace)
                {
                    face = occluder.Faces[ci.Index];
                }
                else if (ci.ComponentIndexType == ComponentIndexType.BrepEdge)
                {
                    face = occluder.Faces[occluder.Edges[ci.Index].AdjacentFaces()[0]];
                }
                if (face is not null && !IsVisible(original, surfacePoints[i], face, null, occluder, tolerance))
                {
                    return null;
                }
            }
            verts.Add(surfacePoints[i]);
        }
        // The interpolation runs from the end of before, through the projected samples, to the
        // start of after. It is degree 3 with chord spacing and matches both end tangents, so the
        // joins stay tangent.
        verts.Add(after.PointAtStart);

        // Interpolate between vertices
        var bridge = Curve.CreateInterpolatedCurve(verts, 3, CurveKnotStyle.Chord, before.TangentAtEnd, after.TangentAtStart);
        if (bridge is null)
        {
            return null;
        }
        // With its domain set to [s0, s1], the bridge fills exactly the parameter gap between the
        // two pieces.
        bridge.Domain = new Interval(s0, s1);
        var nurbs = bridge.ToNurbsCurve();

        // The interpolant can drift off the surface between samples, so it is resampled against
        // the SubD and dropped if it strays beyond tolerance.
        if (nurbs is null || !IsOnSubD(nurbs, subd, tolerance))
        {
            return null;
        }

        return bridge;
    }

    /// <summary>
    /// Reparameterizes the segments so the first-derivative length matches across each join, joins
    /// them into one curve, then removes interior knots within half the tolerance while trying to
    /// stay on the SubD. Returns null when the segments do not join into exactly one curve or the
    /// NURBS conversion fails.
    /// </summary>
    private static NurbsCurve? SmoothJoins(Curve[] segments, SubD subd, double tolerance)
    {
        var domain = new Interval(segments[0].Domain.Min, segments[^1].Domain.Max);

        var extended = new Curve[segments.Length];
        double param = 0;
        double d0 = double.NaN;
        // Example: a segment with domain length 2 and start speed 3, following one that ends at
        // speed 6, gets scale 2 × 3 / 6 = 1. Squeezing it into a domain of length 1 doubles its
        // speed to 6, matching the join.
        for (int i = 0; i < segments.Length; i++)
        {
            double scale = segments[i].Domain.Length;
            if (i > 0)
            {
                double d1 = segments[i].DerivativeAt(segments[i].Domain.Min, 1)[1].Length;
                // d0 is NaN for the first segment, and zero speeds also fail this test; in both
                // cases the plain domain length is kept.
                if (d1 > 0 && d0 > 0)
                {
                    scale *= d1 / d0;
                }
            }
            extended[i] = segments[i].DuplicateCurve();
            extended[i].Domain = new Interval(param, param + scale);
            param += scale;
            // d0 is measured on the reparameterized copy, so the next segment matches the speed it
            // will actually meet.
            d0 = extended[i].DerivativeAt(extended[i].Domain.Max, 1)[1].Length;
        }

        Curve[] joined = Curve.JoinCurves(extended, tolerance, true);
        if (joined == null || joined.Length != 1)
        {
            return null;
        }

        var nurbs = joined[0].ToNurbsCurve();
        if (nurbs is null)
        {
            return null;
        }

        // epsilon scales with the total reparameterized length and separates interior knots from
        // end knots; budget caps how far knot removal may move the curve.
        var epsilon = 1e-9 * param;
        var budget = 0.5 * tolerance;
        // Multiple interior knots are reduced first. That version is used only if it still lies on
        // the SubD, and further removal is reverted if it leaves the SubD. If the reduction itself
        // leaves the SubD, knot removal runs on the unreduced curve with no SubD check.
        var sappy = ReduceMultipleKnots(nurbs, epsilon);

        NurbsCurve smoothed;
        if (IsOnSubD(sappy, subd, tolerance))
        {
            smoothed = RemoveKnots(sappy, epsilon, budget);
            if (!IsOnSubD(smoothed, subd, tolerance))
            {
                smoothed = sappy;
            }
        }
        else
        {
            smoothed = RemoveKnots(nurbs, epsilon, budget);
        }

        // Restoring the overall span puts the result back in the parameter range of the input
        // segments.
        smoothed.Domain = domain;
        return smoothed;

        // Remove knots until budget exceeded
        static NurbsCurve RemoveKnots(NurbsCurve original, double epsilon, double budget)
        {
            // Each pass collects the distinct interior knots, tries them highest multiplicity
            // first, and keeps the first removal whose maximum distance from the input curve stays
            // within budget. Deviation is measured against the input rather than the previous
            // pass, so the total change stays within budget. The loop ends when no knot can be
            // removed.
            var result = original;
            for (; ; )
            {
                var knots = new List<(double knot, int mult)>();
                var list = result.Knots;
                // Stepping by multiplicity visits each distinct knot once.
                for (int i = 0; i < list.Count; i += list.KnotMultiplicity(i))
                {
                    var knot = list[i];
                    if (knot <= original.Domain.Min + epsilon || knot >= original.Domain.Max - epsilon)
                    {
                        continue;
                    }
                    knots.Add((knot, list.KnotMultiplicity(i)));
                }
                knots.Sort((a, b) => { return b.mult.CompareTo(a.mult); });

                NurbsCurve? smoother = null;
                foreach (var knot in knots)
                {
                    var modified = result.Duplicate() as NurbsCurve;
                    if (modified.Knots.RemoveKnotAt(knot.knot))
                    {
                        // The distance check runs at a hundredth of the budget, and a failed
                        // measurement counts as a rejection.
                        if (Curve.GetDistancesBetweenCurves(original, modified, 0.01 * budget, out double error, out _, out _, out _, out _, out _) && error <= budget)
                        {
                            smoother = modified;
                            break;
                        }
                    }
                }

                if (smoother is null)
                {
                    return result;
                }
                result = smoother;
            }
        }

        // Reduce internal multiple knots
        static NurbsCurve ReduceMultipleKnots(NurbsCurve original, double epsilon)
        {
            // Each pass removes at the first interior knot of multiplicity above one that has not
            // failed before. A failed removal is remembered in seen so later passes skip it, and
            // the loop ends when no such knot remains.
            var modified = original.Duplicate() as NurbsCurve;
            var seen = new List<double>();
            while (true)
            {
                var list = modified.Knots;
                var found = double.NaN;
                for (int i = 0; i < list.Count; i += list.KnotMultiplicity(i))
                {
                    var knot = list[i];
                    if (knot <= modified.Domain.Min + epsilon || knot >= modified.Domain.Max - epsilon)
                    {
                        continue;
                    }
                    if (list.KnotMultiplicity(i) <= 1 || seen.Exists(t => Math.Abs(t - knot) <= epsilon))
                    {
                        continue;
                    }
                    found = knot;
                    break;
                }
                if (double.IsNaN(found))
                {
                    return modified;
                }
                if (!modified.Knots.RemoveKnotAt(found))
                {
                    seen.Add(found);
                }
            }
        }
    }

    private static bool IsOnSubD(NurbsCurve curve, SubD subd, double tolerance)
    {
        // Samples n + 1 points evenly over the normalized domain, with n at least 20 and 10 per
        // span, so a 3-span curve gives 31 points. Each sample needs a valid closest point within
        // tolerance, searched up to 10 times tolerance away.
        int n = Math.Max(20, 10 * curve.SpanCount);

        var pts = new Point3d[n + 1];
        for (int i = 0; i <= n; i++)
        {
            pts[i] = curve.PointAt(curve.Domain.ParameterAt((double)i / n));
        }
        subd.ClosestPoints(pts, out Point3d[] surfacePoints, out _, 10 * tolerance);

        if (surfacePoints == null || surfacePoints.Length != pts.Length)
        {
            return false;
        }

        for (int i = 0; i < pts.Length; i++)
        {
            if (!surfacePoints[i].IsValid || surfacePoints[i].DistanceTo(pts[i]) > tolerance)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Split and trim a pulled curve based on its occlusion by other faces of its source surface.
    /// </summary>
    public static Curve[]
        TrimOccluded(Curve original, Curve pulled, BrepFace? face, Mesh? mesh, Brep? brep, double tolerance)
    {
        // Visibility is sampled along the pulled curve at 10 points per span of the original
        // curve; a change between neighbouring samples is refined by bisection into a split
        // parameter.
        var count = original.SpanCount * 10;
        var parameters = pulled.DivideByCount(count, includeEnds: true);
        var visible = new bool[parameters.Length];

        for (int i = 0; i < parameters.Length; i++)
        {
            var pt = pulled.PointAt(parameters[i]);
            visible[i] = IsVisible(original, pt, face, mesh, brep, tolerance);
        }

        var transitions = new List<double>();
        for (int i = 0; i < visible.Length - 1; i++)
        {
            if (visible[i] != visible[i + 1])
            {
                var transition = FindVisibilityTransition(original, pulled, face, parameters[i], parameters[i + 1], visible[i], mesh, brep, tolerance);
                transitions.Add(transition);
            }
        }

        // With no change anywhere, the first sample's visibility decides the whole curve.
        if (transitions.Count == 0)
        {
            return visible[0] ? [pulled] : [];
        }

        var segments = new List<Curve>();
        var split = pulled.Split(transitions);
        if (split.IsNullOrEmpty())
        {
            return [];
        }
        // Each split piece is kept or dropped by the visibility of its midpoint.
        for (int i = 0; i < split.Length; i++)
        {
            if (split[i] is null || !split[i].IsValid)
            {
                continue;
            }
            var pt = split[i].PointAt(split[i].Domain.Mid);
            if (IsVisible(original, pt, face, mesh, brep, tolerance))
            {
                segments.Add(split[i]);
            }
        }
        return segments.ToArray();
    }

    /// <summary>
    /// Finds the nearest place where the original curve meets the normal line through the pulled
    /// point, then checks whether the mesh or Brep lies between the two. A point whose normal line
    /// misses the original curve counts as visible.
    /// </summary>
    private static bool IsVisible(
        Curve original, Point3d pulled, BrepFace? face, Mesh? mesh, Brep? brep, double tolerance)
    {
        // Compute normal to surface from where curve is pulled
        Point3d p;
        Vector3d normal;
        if (face is null)
        {
            mesh!.ClosestPoint(pulled, out p, out normal, double.PositiveInfinity);
        }
        else
        {
            face.ClosestPoint(pulled, out double u, out double v);
            normal = face.NormalAt(u, v);
        }

        // Project original curve onto its flipped normal
        var flipped = new Line(pulled - normal, pulled + normal);
        // The line spans one normal length on each side of the point; the intersection uses
        // tolerance for hits and twice tolerance for overlaps.
        var intersections = Intersection.CurveLine(original, flipped, tolerance, 2 * tolerance);
        if (intersections.Count == 0)
        {
            return true;
        }

        // The intersection closest to the pulled point is taken as the part of the original curve
        // it was pulled from.
        var best = intersections[0].PointA;
        for (int i = 1; i < intersections.Count; i++)
        {
            if (pulled.DistanceTo(intersections[i].PointA) < pulled.DistanceTo(best))
            {
                best = intersections[i].PointA;
            }
        }

        // Check if nearest patch of original curve to pulled projects onto a surface
        var facade = best - pulled;

        // Mesh case: the ray starts a ten-thousandth of the way toward the original curve so it
        // does not hit the surface at the point itself. The direction is not normalized, so hit
        // parameter 1 lies at the original curve; a miss (negative) or a hit at or beyond that
        // point means nothing is in between.
        if (brep is null)
        {
            // Compute along direction of view and see where sightline meets mesh
            var eye = new Ray3d(pulled + facade * 0.0001, facade);
            var hit = Intersection.MeshRay(mesh, eye);

            return hit < 0 || hit >= 1 - 0.0001;
        }

        // Brep case: anything within twice tolerance of the pulled point is its own surface and is
        // ignored, and a point already that close to the original curve is visible.
        var dist = 2 * tolerance;
        if (facade.Length <= dist)
        {
            return true;
        }
        var beam = new LineCurve(pulled, best);
        if (!Intersection.CurveBrep(beam, brep, tolerance, out Curve[] inner, out Point3d[] points))
        {
            return true;
        }
        // Any hit point farther away blocks the sightline; an overlap curve blocks it unless one
        // of its ends touches the pulled point.
        foreach (var pt in points)
        {
            if (pt.DistanceTo(pulled) > dist)
            {
                return false;
            }
        }
        foreach (var curve in inner)
        {
            var pt = curve.PointAtStart;
            if (pt.DistanceTo(pulled) <= dist)
            {
                continue;
            }
            pt = curve.PointAtEnd;
            if (pt.DistanceTo(pulled) <= dist)
            {
                continue;
            }
            return false;
        }

        return true;
    }

    private static double FindVisibilityTransition(
        Curve original, Curve pulled, BrepFace? face,
        double t0, double t1, bool startVisible, Mesh? mesh, Brep? brep, double tolerance)
    {
        // The bisection keeps t0 on the side matching startVisible and t1 on the other. Twelve
        // halvings shrink the bracket to 1/4096 of its length, so a gap of 0.4 ends near 0.0001;
        // the loop stops earlier once NumbersBetween of the bounds drops below 16. The midpoint of
        // the final bracket is returned.
        int maxIter = 12;
        for (int i = 0; i < maxIter; ++i)
        {
            double mid = 0.5 * t0 + 0.5 * t1;
            var pt = pulled.PointAt(mid);
            bool visible = IsVisible(original, pt, face, mesh, brep, tolerance);
            if (visible == startVisible)
            {
                t0 = mid;
            }
            else
            {
                t1 = mid;
            }

            if (t0.NumbersBetween(t1) < 16)
            {
                break;
            }
        }
        return (t0 + t1) / 2;
    }
}
