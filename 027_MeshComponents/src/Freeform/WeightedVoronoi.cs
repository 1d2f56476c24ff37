/*
 * Computes a 2D Voronoi diagram of points weighted additively, multiplicatively or by a blend of
 * both, inside a plane in world space. Process reads the seed twig and optional weight twigs,
 * drops leaves whose point or weight is null or invalid, and keeps idxs so each survivor remembers
 * its leaf index. WeightedVoronoiUtil.Solve then settles plane and boundary, projects seeds to
 * plane coordinates, calls Voronoi2d.Compute, and maps edges, regions and site indices back. The
 * helpers read inputs and write outputs by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using Rhino.Geometry;

#pragma warning disable IDE0060

namespace MeshComponents.Freeform
{
    [IoId("00000000-64e8-4c54-9459-ac768152fa32")]
    [Author("SamP")]
    public sealed class WeightedVoronoi : ModularComponent, IPinCushion
    {
        public WeightedVoronoi() : base(new Nomen("Weighted Voronoi", 
            "Construct the 2D Voronoi diagram of points with additive and multiplicative weights.", 
            "Intersect", "Region", 100, Rank.Obscure)) { }
        public WeightedVoronoi(IReader reader) : base(reader) { }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            // Inputs are read by position later: 0 points, 1 plane, 2 boundary, 3 additive, 4
            // multiplicative, 5 blend. GetSpace depends on positions 1 and 2.
            inputs.RegularAdder.AddPoint("Points", "Pt", 
                "Seed points for each cell region.",
                Access.Twig);

            inputs.AddHiddenPlane("Plane", "Pl", 
                "Optional plane override. If omitted, either the boundary or the best fit plane is used.", 
                "Space", OpenColor.Blue5, Access.Item, Requirement.MayBeMissing);

            inputs.AddHiddenRectangle("Boundary", "Bn", 
                "Optional boundary rectangle. If omitted, the points' bounding box is used.", 
                "Space", OpenColor.Blue6, Access.Item, Requirement.MayBeMissing);

            inputs.AddNumber("Additive", "Wa", 
                "Optional additive weight per point.", 
                "Weighting", OpenColor.Yellow7, Access.Twig, Requirement.MayBeMissing);

            inputs.AddNumber("Multiplicative", "Wm", 
                "Optional multiplicative weight per point.", 
                "Weighting", OpenColor.Yellow8, Access.Twig, Requirement.MayBeMissing);
            
            // Blend is only read when both weight lists are in use; otherwise Process fixes it
            // itself.
            inputs.AddNumber("Blend", "Bl", 
                "Blend factor between additive and multiplicative weights, assuming both are specified.", 
                "Weighting", OpenColor.Red6, new UiNumber(3, 0.5M, 0, 1), Access.Item);
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            // The output layout is shared with WeightedVoronoiUtil, so the SetTwig indices 0 to 3
            // in Solve match it.
            WeightedVoronoiUtil.AddOutputs(outputs);
        }

        /// <summary>
        /// Declares the absolute tolerance pin, which is the value Solve reads through
        /// GetTolerance.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
            }
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetTwig(0, out Twig<Point3d>? twigPts);
            // Without points, the method returns before setting any output.
            if (twigPts!.ItemCount == 0)
            {
                return;
            }

            // Collect voronoi space.
            if (!WeightedVoronoiUtil.GetSpace(access, out bool hasPlane, out Plane plane, 
                out bool hasBoundary, out Rectangle3d boundary))
            {
                // Only an invalid explicit plane reaches this return, and it has already been
                // reported as an error.
                return;
            }

            // Collect weights.
            bool hasAdds = access.GetTwig(3, out Twig<double>? twigAdds);
            bool hasMuls = access.GetTwig(4, out Twig<double>? twigMuls);
            // An empty weight twig counts as absent. A twig whose leaf count differs from the
            // points is ignored with a warning, because weights pair with points by leaf index.
            if (hasAdds)
            {
                if (twigAdds!.LeafCount == 0)
                {
                    hasAdds = false;
                }
                else if (twigAdds.LeafCount != twigPts!.LeafCount)
                {
                    access.AddWarning("Mismatched Weights", "The additive weight list must have " +
                        "the same size as the point list. Additive weights will be ignored.");
                    hasAdds = false;
                }
            }
            if (hasMuls)
            {
                if (twigMuls!.LeafCount == 0)
                {
                    hasMuls = false;
                }
                else if (twigMuls.LeafCount != twigPts!.LeafCount)
                {
                    access.AddWarning("Mismatched Weights", "The multiplicative weight list must have " +
                        "the same size as the point list. Multiplicative weights will be ignored.");
                    hasMuls = false;
                }
            }

            // The arrays are filled compactly: badIdx is both the accepted count and the next free
            // slot, and idxs[k] keeps the leaf index of entry k. For example, leaves [p0, null,
            // p2] give idxs [0, 2] and badIdx 2, and all four arrays are then trimmed to that
            // length.
            var idxs = new int[twigPts.ItemCount];
            var pts = new Point3d[idxs.Length];
            var adds = new double[idxs.Length];
            var muls = new double[idxs.Length];
            int badIdx = 0;
            for (int i = 0; i < twigPts.LeafCount; i++)
            {
                if (twigPts!.NullAt(i))
                {
                    continue;
                }
                // A null weight at the same leaf removes the whole point, keeping points and
                // weights aligned.
                if (hasAdds && twigAdds!.NullAt(i))
                {
                    continue;
                }
                if (hasMuls && twigMuls!.NullAt(i))
                {
                    continue;
                }

                var pt = twigPts.ItemAt(i);
                if (!WeightedVoronoiUtil.VerifyPoint(access, pt))
                {
                    continue;
                }
                
                // Missing weights take the neutral values 0 for additive and 1 for multiplicative.
                var add = hasAdds ? twigAdds!.ItemAt(i) : 0.0;
                var mul = hasMuls ? twigMuls!.ItemAt(i) : 1.0;
                if (!WeightedVoronoiUtil.VerifyAdditiveWeight(access, add) || 
                    !WeightedVoronoiUtil.VerifyMultiplicativeWeight(access, mul))
                {
                    continue;
                }

                idxs[badIdx] = i;
                pts[badIdx] = pt;
                adds[badIdx] = add;
                muls[badIdx] = mul;
                badIdx++;
            }
            Array.Resize(ref idxs, badIdx);
            Array.Resize(ref pts, badIdx);
            Array.Resize(ref adds, badIdx);
            Array.Resize(ref muls, badIdx);

            // Set the blend factor.
            double blend;
            // With both weight kinds, the blend input decides the mix and is checked against the 0
            // to 1 range. With only multiplicative weights the blend is 1; otherwise it is 0.
            if (hasAdds && hasMuls)
            {
                _ = access.GetItem(5, out blend);
                access.RectifyDomain(ref blend, (0, 1), "Blend");
            }
            else
            {
                blend = hasMuls ? 1.0 : 0.0;
            }

            // A null weight array tells Solve that the weight is absent. Cells are only built when
            // output 1 is visible.
            WeightedVoronoiUtil.Solve(access, twigPts, idxs, pts, hasAdds ? adds : null, hasMuls ? muls : null, 
                blend, hasPlane, plane, hasBoundary, boundary, 
                ModularOutputs.IsVisible(1));
        }
    }

    /// <summary>
    /// Holds the shared output layout, input checks and solver for the weighted Voronoi component.
    /// Each check adds its own warning before returning false.
    /// </summary>
    internal static class WeightedVoronoiUtil
    {
        /// <summary>
        /// The order here fixes the output indices Solve writes to: 0 edges, 1 cells, 2 left sites,
        /// 3 right sites.
        /// </summary>
        internal static void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.AddCurve("Edges", "Ed", "Voronoi cell edges.",
                "Geometry", OpenColor.Cyan7, Access.Twig);
            outputs.AddHiddenRegion("Cells", "Cl", "Voronoi cell regions for each point, " +
                "including holes and disjoint areas.", 
                "Geometry", OpenColor.Lime7, Access.Twig);

            outputs.AddHiddenInteger("Left", "Li", "Index of the site on the left of each edge, " +
                "or -1 for the outside.",
                "Topology", OpenColor.Pink5, Access.Twig);
            outputs.AddHiddenInteger("Right", "Ri", "Index of the site on the right of each edge, " +
                "or -1 for the outside.",
                "Topology", OpenColor.Pink6, Access.Twig);
        }

        /// <summary>
        /// Reads the plane from input 1 and the boundary from input 2. An invalid plane is fatal. A
        /// boundary that is invalid or has zero width or height is only dropped with a warning, and
        /// hasBoundary is cleared.
        /// </summary>
        internal static bool GetSpace(IDataAccess access, out bool hasPlane, out Plane plane,
            out bool hasBoundary, out Rectangle3d boundary)
        {
            hasPlane = access.GetItem(1, out plane);
            hasBoundary = access.GetItem(2, out boundary);
            if (hasPlane && !plane.IsValid)
            {
                access.AddError("Invalid Plane", "The voronoi plane is not valid.");
                return false;
            }
            if (hasBoundary)
            {
                if (!boundary.IsValid ||
                    boundary.Width <= 0.0 || boundary.Height <= 0.0)
                {
                    access.AddWarning("Invalid Boundary", "The boundary rectangle is invalid " +
                        "or has no area and will be ignored.");
                    hasBoundary = false;
                }
            }
            return true;
        }

        internal static bool VerifyPoint(IDataAccess access, Point3d point)
        {
            if (!point.IsValid)
            {
                access.AddWarning("Invalid Point", "Invalid seed points will be ignored.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only NaN and infinite values fail; any finite additive weight passes, including negative
        /// ones.
        /// </summary>
        internal static bool VerifyAdditiveWeight(IDataAccess access, double weight)
        {
            if (double.IsNaN(weight) || double.IsInfinity(weight))
            {
                access.AddWarning("Invalid Weight", "Points with invalid or infinite " +
                    "additive weights will be omitted.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The weight must be finite and positive with a finite reciprocal, because Solve divides
        /// by it. For example, 1e-310 is positive, but 1 / 1e-310 overflows to infinity, so it is
        /// rejected.
        /// </summary>
        internal static bool VerifyMultiplicativeWeight(IDataAccess access, double weight)
        {
            if (double.IsNaN(weight) || double.IsInfinity(weight))
            {
                access.AddWarning("Invalid Weight", "Points with invalid or infinite " +
                    "multiplicative weights will be omitted.");
                return false;
            }
            if (weight <= 0.0)
            {
                access.AddWarning("Invalid Weight", "Points with non-positive " +
                    "multiplicative weights will be omitted.");
                return false;
            }
            if (double.IsInfinity(1.0 / weight))
            {
                access.AddWarning("Invalid Weight", "Points with multiplicative weights " +
                    "too close to zero will be omitted.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Expects points, idxs and any given adds and muls to share one length and order. Throws
        /// OperationCanceledException when the solution token is cancelled. This is checked at the
        /// start, after plane fitting, and for each edge and each site.
        /// </summary>
        internal static void Solve(IDataAccess access, Twig<Point3d> twigPoints, 
            int[] idxs, Point3d[] points, double[]? adds, double[]? muls, double blend,
            bool hasPlane, Plane plane,
            bool hasBoundary, Rectangle3d boundary, 
            bool wantCells)
        {
            // Detects uniformity where there's no better overload of DistinctBy for floats.
            bool Uniform(double[] weights)
            {
                // Needs at least one weight, which the count check guarantees. Each weight is
                // compared with the running minimum, and the loop returns false early once a
                // weight is more than 16 NumbersBetween away. The final test compares min with
                // max.
                double min = weights[0];
                double max = weights[0];
                for (int i = 1; i < weights.Length; i++)
                {
                    var weight = weights[i];
                    if (weight.NumbersBetween(min) > 16)
                    {
                        return false;
                    }
                    min = Math.Min(min, weight);
                    max = Math.Max(max, weight);
                }
                return min.NumbersBetween(max) <= 16;
            }

            // Gets the overall bounding box of an array of weighted points.
            BoundingBox Box(Point2d[] pts)
            {
                var bb = BoundingBox.Empty;
                foreach (var pt in pts)
                {
                    // Flattening to z = 0 makes the box describe the plane coordinates only.
                    bb.Union(new Point3d(pt.X, pt.Y, 0));
                }
                return bb;
            }

            // Maps a site index back to the original point index, or to -1 for the outside.
            int PointIndex(int site)
            {
                if (site >= 0)
                {
                    return idxs[site];
                }
                return -1;
            }

            // Tests if an edge is axis aligned on either X or Y.
            bool AxisAligned(Vector2d edge)
            {
                // For example, for (5, 1e-9) the smaller component 1e-9 is within 1e-8 × 5, so the
                // edge counts as aligned.
                return Math.Min(Math.Abs(edge.X), Math.Abs(edge.Y)) <= 1e-8 * edge.Length;
            }

            // Decline to solve if the whole solution was already cancelled.
            access.Solution.Token.ThrowIfCancellationRequested();

            int count = points.Length;
            // The checks in Process may have filtered out every point.
            if (count == 0)
            {
                access.AddWarning("No Valid Points", "None of the points have valid " +
                    "coordinates and weights.");
                return;
            }

            bool hasAdds = adds is not null;
            bool hasMuls = muls is not null;

            // Collect negated additive and inverted multiplicative weights.
            var ws1s = new double[count];
            var ws2s = new double[count];
            for (int i = 0; i < count; i++)
            {
                // The solver receives negated additive and reciprocal multiplicative weights. For
                // example, additive 2 becomes -2 and multiplicative 4 becomes 0.25.
                ws1s[i] = hasAdds ? -adds![i] : 0.0;
                ws2s[i] = hasMuls ? 1.0 / muls![i] : 1.0;
            }

            // Obtain the voronoi plane.
            if (!hasPlane)
            {
                // Without an explicit plane, the boundary's plane comes first and a best fit
                // through the points second.
                if (hasBoundary)
                {
                    var bgPlane = boundary.Plane;
                    plane = bgPlane;
                }
                else
                {
                    // A failed fit is fatal. If the fitted normal is within 1e-6 of a world axis,
                    // the plane is rebuilt from world axes at the same origin. The normal then
                    // becomes +Z, +X or +Y, whatever its fitted sign.
                    if (Plane.FitPlaneToPoints(points, out plane) != PlaneFitResult.Success)
                    {
                        access.AddError("Invalid Plane", "The voronoi plane could not be determined " +
                            "from the points and must be set.");
                        return;
                    }
                    // Orthogonalize the results from a best fit plane.
                    if (plane.ZAxis.Z > 0.999999 || plane.ZAxis.Z < -0.999999)
                    {
                        plane = new Plane(plane.Origin, Vector3d.XAxis, Vector3d.YAxis);
                    }
                    else if (plane.ZAxis.X > 0.999999 || plane.ZAxis.X < -0.999999)
                    {
                        plane = new Plane(plane.Origin, Vector3d.YAxis, Vector3d.ZAxis);
                    }
                    else if (plane.ZAxis.Y > 0.999999 || plane.ZAxis.Y < -0.999999)
                    {
                        plane = new Plane(plane.Origin, -Vector3d.XAxis, Vector3d.ZAxis);
                    }
                    access.Solution.Token.ThrowIfCancellationRequested();
                }
            }
            // Project points onto plane.
            var pts2s = new Point2d[count];
            for (int i = 0; i < count; i++)
            {
                // ClosestParameter gives plane coordinates, and all later geometry works in these
                // (u, v) values at z = 0.
                if (!plane.ClosestParameter(points[i], out double u, out double v))
                {
                    access.AddError("Projection Failure", "The points could not be projected onto the " +
                        "voronoi plane.");
                    return;
                }
                pts2s[i] = new Point2d(u, v);
            }

            // Weighting checks.
            if (hasAdds && Uniform(ws1s))
            {
                // Uniform weights earn only a remark, and the diagram is still computed.
                access.AddRemark("Uniform Weighting", "All sites share the same additive weights, " +
                    "which cancels out the effects of weighting.");
            }
            if (hasMuls && Uniform(ws2s))
            {
                access.AddRemark("Uniform Weighting", "All sites share the same multiplicative weights, " +
                    "which cancels out the effects of weighting.");
            }
            // Blend factor...
            if (!(hasAdds && hasMuls))
            {
                // This repeats the blend rule from Process, so any caller gets 1 for
                // multiplicative-only weights and 0 otherwise.
                blend = hasMuls ? 1.0 : 0.0;
            }

            // Establish the Voronoi boundary.
            BoundingBox? bnd = null;
            if (hasBoundary)
            {
                // The boundary corners are projected into plane coordinates, and their bounding
                // box becomes the limit.
                var corners = new Point2d[4];
                for (int d = 0; d < corners.Length; d++)
                {
                    plane.ClosestParameter(boundary.Corner(d), out double u, out double v);
                    corners[d] = new Point2d(u, v);
                }
                var bb = Box(corners);
                double dx = bb.Max.X - bb.Min.X;
                double dy = bb.Max.Y - bb.Min.Y;
                // A thinner side of at most a millionth of the wider side means the rectangle
                // stands edge-on to the plane. In that case bnd stays null and the points' box is
                // used instead.
                if (Math.Min(dx, dy) <= 1E-6 * Math.Max(dx, dy))
                {
                    access.AddWarning("Invalid Boundary", "The boundary is perpendicular " +
                        "to the voronoi plane and will be ignored.");
                }
                else
                {
                    // Edges from corner 0 to corners 1 and 3 should follow the plane axes. If they
                    // do not, the enclosing axis-aligned box is used with a remark.
                    if (!AxisAligned(corners[1] - corners[0]) || 
                        !AxisAligned(corners[3] - corners[0]))
                    {
                        access.AddRemark("Unaligned Boundary", "The boundary is not aligned with the " +
                            "voronoi plane, so its bounding box within the plane is used.");
                    }
                    bnd = bb;
                }
            }
            if (!bnd.HasValue)
            {
                // Without a usable boundary, the points' own extent decides. Coincident points are
                // an error, a flat extent gets a square box, and otherwise Compute receives no
                // box.
                var bb = Box(pts2s);
                double dx = bb.Max.X - bb.Min.X;
                double dy = bb.Max.Y - bb.Min.Y;
                double max = Math.Max(dx, dy);
                if (max <= 0.0)
                {
                    // All points are the same.
                    access.AddError("Boundary Required", "A single point, or points which all coincide, "  +
                        "need a boundary rectangle.");
                    return;
                }
                // For example, points spanning 10 by 0 give max 10 and offset 7.5, producing a 15
                // by 15 square around the centre.
                if (Math.Min(dx, dy) <= 1E-6 * max)
                {
                    // Create a dummy square boundary half again as large as the original bounding box.
                    var pt = bb.Center;
                    var offset = 0.75 * max;
                    bnd = new BoundingBox(pt.X - offset, pt.Y - offset, 0.0, pt.X + offset, pt.Y + offset, 0.0);
                }
            }

            // Compute.
            if (!access.GetTolerance(out double tol))
            {
                // Without a tolerance value, the solver receives 0.
                tol = 0.0;
            }
            string? name = null;
            string? msg = null;
            // Compute fills name and msg on failure, and defaults replace any it leaves null.
            var result = Voronoi2d.Compute(pts2s, ws2s, ws1s, blend, bnd, tol,
                wantCells, access.Solution.Token,
                ref name, ref msg);
            if (result is null)
            {
                access.AddError(name ?? "Voronoi Failure", msg ?? "Weighted voronoi " +
                    "diagram failed to compute for unknown reasons.");
                return;
            }

            // Collect the site information.
            var lefts = new int[result.EdgeSites.Length];
            var rights = new int[result.EdgeSites.Length];
            var edges = result.Edges;
            // Plane coordinates are local to plane, so mapping WorldXY onto plane returns the
            // curves to world space.
            var transform = Transform.PlaneToPlane(Plane.WorldXY, plane);
            // For each edge, both compact site numbers are mapped through PointIndex to leaf
            // indices, or to -1 when negative. A duplicate of the curve is transformed instead of
            // the returned object.
            for (int e = 0; e < result.EdgeSites.Length; e++)
            {
                access.Solution.Token.ThrowIfCancellationRequested();

                // Collect left and right sites.
                lefts[e] = PointIndex(result.EdgeSites[e].I);
                rights[e] = PointIndex(result.EdgeSites[e].J);

                // Transform edge curves back into world space.
                edges[e] = edges[e].DuplicateCurve();
                edges[e].Transform(transform);
            }

            // Edges, lefts and rights share index e, so an edge's neighbouring sites sit at the
            // same position in outputs 2 and 3.
            access.SetTwig(0, Garden.TwigFromList(edges));
            access.SetTwig(2, Garden.TwigFromList(lefts));
            access.SetTwig(3, Garden.TwigFromList(rights));
            
            if (wantCells)
            {
                if (!result.Cells.IsNullOrEmpty())
                {
                    // Produce interesting regions...
                    var regions = new Region[twigPoints.LeafCount];
                    var metHs = new MetaData[regions.Length];
                    var cells = result.Cells;
                    var cellSites = result.CellSites;
                    var facecrawlExtFaces = new List<Curve>();
                    var facecrawlIntFaces = new List<Curve>();
                    // Regions are sized by leaf count and stored at each point's leaf index, so
                    // leaves skipped in Process stay null in place.
                    for (int p = 0; p < pts2s.Length; p++)
                    {
                        access.Solution.Token.ThrowIfCancellationRequested();

                        facecrawlExtFaces.Clear();
                        facecrawlIntFaces.Clear();
                        // All cells for site p are gathered. Clockwise curves in plane coordinates
                        // become holes, and the rest become outer boundaries.
                        for (int c = 0; c < cellSites.Length; c++)
                        {
                            if (p == cellSites[c])
                            {
                                if (cells[c].ClosedCurveOrientation(Plane.WorldXY) == CurveOrientation.Clockwise)
                                {
                                    facecrawlIntFaces.Add(cells[c]);
                                }
                                else
                                {
                                    facecrawlExtFaces.Add(cells[c]);
                                }
                            }
                        }
                        // A site with only holes, or with no cell, gets no region.
                        if (facecrawlExtFaces.Count > 0)
                        {
                            var region = Region.CreateFromCurves(facecrawlExtFaces.ToArray(),
                                facecrawlIntFaces.ToArray(), false);
                            // The region moves into world space and keeps the metadata of its
                            // source point.
                            regions[idxs[p]] = region.Transform(transform);
                            metHs[idxs[p]] = twigPoints.MetaAt(idxs[p]);
                        }
                    }
                    access.SetTwig(1, Garden.TwigFromList(regions, metHs));
                }
            }
        }
    }
}
