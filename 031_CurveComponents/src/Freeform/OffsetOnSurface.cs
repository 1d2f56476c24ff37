/*
 * Offsets a curve across a surface by a fixed distance and outputs the resulting curves as a twig.
 * Process reads the curve, distance and surface, passes the curve through unchanged for a zero
 * distance, and otherwise converts the inputs to a Rhino curve and a Brep. A single-face Brep is
 * handled by OffsetWholeCurveOnFace. For several faces, the curve is split into segments and each
 * segment is assigned a face with ClosestFaceIndex; unassigned segments then borrow a face from a
 * neighbour. If all segments share one face, the whole curve is offset on it; otherwise
 * GroupPiecesByFace merges runs of segments on the same face, each run goes through OffsetOnFace,
 * and the pieces are joined.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace CurveComponents.Freeform;

[IoId("00000000-3a38-428b-ad92-eef80714bffa")]
[Grasshopper2.Author("MarkT")]
public sealed class OffsetOnSurface : Component, IPinCushion
{
    public OffsetOnSurface()
        : base(new Nomen("Offset On Surface", "Offset a curve on a surface.", "Curve", "Freeform", 5, Rank.Vital))
    {
    }

    public OffsetOnSurface(IReader reader)
        : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        // The default polyline lies in the plane x = 0 and runs up the y = -5 side, across the top
        // at z = 10 and down the y = 5 side of the default box, so the default curve lies on the
        // default surface.
        inputs.AddCurve("Curve", "Cr", "Curve to offset.", Access.Item, Requirement.MustExist)
            .Set(new Polyline(new Point3d[4]
            {
                new Point3d(0.0, -5.0, 3.0),
                new Point3d(0.0, -5.0, 10.0),
                new Point3d(0.0, 5.0, 10.0),
                new Point3d(0.0, 5.0, 3.0)
            }));
        inputs.AddNumber("Distance", "Ds", "Offset distance.", Access.Item, Requirement.MustExist).Set(0.5);
        inputs.AddSurface("Surface", "Sf", "Surface for offset operation.", Access.Item, Requirement.MustExist)
            .Set(new Box(Plane.WorldXY, new Interval(-5.0, 5.0), new Interval(-5.0, 5.0), new Interval(0.0, 10.0)));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        // The output is a twig because one offset can yield several curves, for instance when
        // pieces from different faces fail to join.
        outputs.AddCurve("Curve", "Cr", "Offset curve.", Access.Twig);
    }

    /// <summary>
    /// Only the absolute tolerance pin is offered.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
        get { yield return AbsoluteTolerancePin.Id; }
    }

    protected override void Process(IDataAccess access)
    {
        // 1. Initial Setup & Inputs
        access.GetItemWithCurveAssistant(0, out object curveItem, out ICurveAssistant curveAssistant);
        access.GetItem(1, out double offsetDistance);
        access.GetItemWithSurfaceAssistant(2, out object surfaceItem, out ISurfaceAssistant surfaceAssistant);

        // A distance this close to zero returns the input item as is, before any conversion or
        // tolerance lookup, so even a curve that cannot be converted passes through.
        if (Math.Abs(offsetDistance) < 2.220446049250313e-16)
        {
            access.SetTwig(0, Garden.TwigFromOneValue(curveItem));
            return;
        }

        access.GetTolerance(out double tolerance);
        // RectifyNonNegative keeps a negative tolerance out of the offset and join calls below.
        access.RectifyNonNegative(ref tolerance, "abs");

        var curve = curveAssistant.ConvertToRhinoCurve(curveItem);
        if (curve == null)
        {
            access.AddError("Invalid Curve", "Curve input could not be converted into a valid Rhino-compliant curve.");
            return;
        }

        var brep = surfaceAssistant?.ConvertToBrep(surfaceItem);
        if (brep == null)
        {
            access.AddError("Invalid Surface", "Surface could not be converted into Rhino compliant geometry.");
            return;
        }

        // 2. Core Logic
        var absTolerance = Math.Min(tolerance, Math.Abs(offsetDistance) * 0.05);
        // absTolerance, computed just above, caps the offset tolerance at 5% of the distance, so
        // small offsets get a finer value: with tolerance 0.01, a distance of 0.5 gives min(0.01,
        // 0.025) = 0.01, while 0.1 gives min(0.01, 0.005) = 0.005.
        var resultCurves = new List<Curve>();

        if (brep.Faces.Count == 1)
        {
            // Single-face surface: offset the whole curve on that face.
            OffsetWholeCurveOnFace(curve, brep.Faces[0], offsetDistance, tolerance, absTolerance, resultCurves);
        }
        else
        {
            // Multi-face surface: split curve into segments
            Curve[] curveSegs = curve.DuplicateSegments();
            // When no segments come back, the whole curve is used as the only segment, so the
            // arrays below have at least one entry.
            if (curveSegs.IsNullOrEmpty())
                curveSegs = [curve];

            // Assign every segment the face nearest to its midpoint.
            var segFaces = new int[curveSegs.Length];
            for (var i = 0; i < curveSegs.Length; i++)
            {
                // The face is chosen at the midpoint by arc length, so a segment that straddles a
                // face edge goes to whichever face holds its middle.
                Point3d mid = curveSegs[i].PointAtNormalizedLength(0.5);
                segFaces[i] = ClosestFaceIndex(brep, mid);
            }

            // Classification failed on every segment — nothing to do
            var firstValid = -1;
            for (var i = 0; i < curveSegs.Length; i++)
                if (segFaces[i] >= 0) { firstValid = i; break; }
            if (firstValid < 0)
            {
                access.AddError("Classification Failed", "Could not assign curve pieces to any surface face. Check that the curve actually lies on (or near) the supplied surface.");
                return;
            }

            // Unassigned leading segments take the first valid face, later ones take their predecessor's face
            for (var i = 0; i < firstValid; i++)
                segFaces[i] = segFaces[firstValid];
            // Gaps are filled forwards. For faces [-1, 3, -1, 1], firstValid is 1, the leading
            // entry becomes 3 and the third entry copies its predecessor, giving [3, 3, 3, 1].
            // After this step no entry is negative.
            for (var i = firstValid + 1; i < curveSegs.Length; i++)
                if (segFaces[i] < 0)
                    segFaces[i] = segFaces[i - 1];

            // If every segment landed on the same face, offset the whole curve on that face.
            var allSameFace = true;
            for (var i = 1; i < segFaces.Length; i++)
                if (segFaces[i] != segFaces[0]) { allSameFace = false; break; }

            if (allSameFace)
            {
                OffsetWholeCurveOnFace(curve, brep.Faces[segFaces[0]], offsetDistance, tolerance, absTolerance, resultCurves);
            }
            else
            {
                // Offset each contiguous same-face group as one curve, then join the pieces.
                foreach ((Curve group, BrepFace face) in GroupPiecesByFace(curveSegs, segFaces, brep))
                {
                    // Going by the parameter order, the pin tolerance arrives as abs and
                    // absTolerance as tolerance. Null or empty results for a group are skipped, so
                    // one failing group does not stop the others.
                    Curve[] offsetResults = OffsetOnFace(group, face, offsetDistance, tolerance, absTolerance);
                    if (!offsetResults.IsNullOrEmpty())
                        resultCurves.AddRange(offsetResults);
                }

                if (resultCurves.Count > 1)
                {
                    // Joining uses the pin tolerance. If JoinCurves returns nothing, the unjoined
                    // pieces are kept.
                    Curve[] joined = Curve.JoinCurves(resultCurves.ToArray(), tolerance);
                    if (!joined.IsNullOrEmpty())
                    {
                        resultCurves.Clear();
                        resultCurves.AddRange(joined);
                    }
                }
            }
        }

        // 3. Output
        if (resultCurves.Count == 0)
        {
            access.AddError("Offset Failed", "Curve could not be offset on the supplied surface.");
            return;
        }

        // A single-face Brep that yields several curves gets no remark.
        if (brep.Faces.Count > 1 && resultCurves.Count > 1)
            access.AddRemark("Disjoint Offsets", "Offset pieces did not join into a single curve. This typically happens when the input curve crosses face boundaries non-perpendicularly — a true uniform-distance offset cannot also meet exactly at the face transition.");

        access.SetTwig(0, Garden.TwigFromList(resultCurves.ToArray()));
    }

    /// <summary>
    /// Offset an entire curve on a single face and join the result.
    /// </summary>
    private static void OffsetWholeCurveOnFace(Curve curve, BrepFace face, double offset, double abs, double tolerance, List<Curve> results)
    {
        // Going by the call in Process, offset receives the signed distance, abs the pin tolerance
        // and tolerance the smaller absTolerance. The surface offset therefore runs at the finer
        // value, and the join below runs at the pin value, keeping the raw pieces if joining
        // yields nothing.
        Curve[] raw = curve.OffsetOnSurface(face, offset, tolerance);
        if (raw.IsNullOrEmpty())
            return;
        Curve[] joined = Curve.JoinCurves(raw, abs);
        results.AddRange(!joined.IsNullOrEmpty() ? joined : raw);
    }

    /// <summary>
    /// Walk the per-piece face assignment and merge contiguous same-face pieces into one curve
    /// (via PolyCurve.Append), so each contiguous piece goes through OffsetOnFace as a unit.
    /// Returns each merged group paired with its target face.
    /// </summary>
    private static List<(Curve Curve, BrepFace Face)> GroupPiecesByFace(Curve[] pieces, int[] pieceFaces, Brep brep)
    {
        var result = new List<(Curve, BrepFace)>();
        var groupStart = 0;
        // The loop runs one index past the end so that i == pieces.Length closes the last group.
        // For example, faces [2, 2, 0, 0, 2] give three groups: pieces 0–1 on face 2, pieces 2–3
        // on face 0 and piece 4 on face 2. A face can appear in more than one group.
        for (var i = 1; i <= pieces.Length; i++)
        {
            if (i == pieces.Length || pieceFaces[i] != pieceFaces[groupStart])
            {
                Curve merged;
                // A lone piece is used as is; longer runs are appended into a PolyCurve in their
                // original order.
                if (i - groupStart == 1)
                {
                    merged = pieces[groupStart];
                }
                else
                {
                    var poly = new PolyCurve();
                    for (var j = groupStart; j < i; j++)
                        poly.Append(pieces[j]);
                    merged = poly;
                }
                // pieceFaces must hold valid face indices here; Process ensures this by filling
                // every negative entry before calling.
                result.Add((merged, brep.Faces[pieceFaces[groupStart]]));
                groupStart = i;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the BrepFace index nearest to `point`, or -1 if the closest point
    /// could not be found or does not lie on a face.
    /// </summary>
    private static int ClosestFaceIndex(Brep brep, Point3d point)
    {
        // double.MaxValue as the maximum distance means a point however far from the Brep still
        // gets a closest point.
        if (!brep.ClosestPoint(point, out Point3d _, out ComponentIndex ci, out _, out _, double.MaxValue, out _))
            return -1;
        // When the closest point is reported on an edge or vertex rather than a face, the result
        // is -1, and Process then borrows a neighbouring segment's face.
        return ci.ComponentIndexType == ComponentIndexType.BrepFace ? ci.Index : -1;
    }

    /// <summary>
    /// Non-planar faces use Curve.OffsetOnSurface directly. For planar faces, the curve is
    /// projected into the face plane and offset as a planar curve, without reference to the face's
    /// outline.
    /// </summary>
    private static Curve[] OffsetOnFace(Curve curve, BrepFace face, double distance, double abs,
        double tolerance)
    {
        if (!face.TryGetPlane(out Plane plane))
            return curve.OffsetOnSurface(face, distance, tolerance);

        var offCurve = Curve.ProjectToPlane(curve, plane);
        if (offCurve is not { IsValid: true })
            return [];

        // A nearly straight projection is replaced by a true line between the same end points,
        // judged at the tolerance parameter, which is absTolerance from Process.
        if (offCurve.IsLinear(tolerance))
            offCurve = new LineCurve(offCurve.PointAtStart, offCurve.PointAtEnd);

        // The start tangent crossed with the plane normal gives the in-plane side direction. A
        // zero cross product fails Unitize and yields no result.
        var vector = Vector3d.CrossProduct(offCurve.TangentAtStart, plane.Normal);
        if (!vector.Unitize())
            return [];

        // The side point lies far along that direction and tells Offset which side of the curve to
        // use.
        var direction = offCurve.PointAtStart + vector * 1000000.0;
        return offCurve.Offset(direction, plane.Normal, distance, abs, 0.017453292519943295, false, CurveOffsetCornerStyle.Sharp, CurveOffsetEndStyle.None);
    }
}
