/*
 * Turns a point set into a 3D Delaunay tetrahedralisation and Voronoi cells clipped to a box, with
 * optional derived graphs and meshes. Compute drops invalid points, welds near-duplicates, orders
 * the survivors along a Hilbert curve and hands that order to DelaunayBuilder. Every later stage
 * works on merged indices, and only the cell array is mapped back to input positions at the end.
 * Voronoi cells are clipped in parallel from the builder's neighbour lists, using per-worker
 * scratch state; the edge soup the workers collect is welded into distinct lines afterwards.
 * Tetrahedra are compacted, optionally filtered by quality, and the Delaunay edge graph is rebuilt
 * from the tetrahedra that are kept.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Grasshopper2.Parallel;
using Rhino;
using Rhino.Geometry;
using Maths = Grasshopper2.Maths;

namespace Grasshopper2.Geometry.Delaunay3d
{
    /// <summary>
    /// Computes 3D Delaunay tetrahedralisations and clipped Voronoi cells. Points are
    /// Hilbert-sorted before incremental insertion; each Voronoi cell is built by
    /// half-space clipping against its Delaunay neighbours inside a clip box.
    /// </summary>
    public static class DelaunayVoronoi3d
    {
        /// <summary>
        /// Computes the Delaunay tetrahedralisation, the clipped Voronoi cells, or both,
        /// of the supplied points inside <paramref name="clipBox"/>.
        /// </summary>
        /// <param name="points">Input points; invalid points are dropped.</param>
        /// <param name="duplicateTolerance">Points within this distance are treated as one.</param>
        /// <param name="clipBox">Voronoi clipping domain. Null derives one from the point set.</param>
        /// <param name="outputs">Which outputs to build.</param>
        /// <param name="minTetQuality">
        /// Quality threshold in (0, 1] for the returned tetrahedra; 0 (default) returns
        /// the raw Delaunay tetrahedralisation.
        /// </param>
        /// <param name="token">Cancellation token.</param>
        public static DelaunayVoronoiResult Compute(
            IEnumerable<Point3d> points,
            double duplicateTolerance,
            BoundingBox? clipBox = null,
            DelaunayVoronoiOutputs outputs = DelaunayVoronoiOutputs.All,
            double minTetQuality = 0.0,
            CancellationToken token = default)
        {
            if (points == null)
                throw new ArgumentNullException(nameof(points));

            // Reuses the caller's list when it is one; otherwise the sequence is enumerated once
            // into a list, so the loops below can index it and read Count.
            var input = points as IList<Point3d> ?? new List<Point3d>(points);
            int inputCount = input.Count;

            // Drop invalid points, remembering original indices.
            var validPts = new List<Point3d>(inputCount);
            // Kept parallel to validPts: validOrig[j] is the input index of validPts[j]. The merge
            // step numbers only valid points, so this list translates its indices back to input
            // positions.
            var validOrig = new List<int>(inputCount);
            for (int i = 0; i < inputCount; i++)
            {
                var pt = input[i];
                if (!pt.IsValid)
                    continue;
                validPts.Add(pt);
                validOrig.Add(i);
            }

            // This threshold is checked again after merging, because valid points can collapse
            // below four. For example, five valid points that weld into three still cannot span a
            // tetrahedron.
            if (validPts.Count < 4)
                throw new ArgumentException("At least four valid, finite points are required.", nameof(points));

            // Merged indices follow the order in which groups first appear among the valid points.
            // px, py and pz hold the coordinates of each group's first point, not an average of
            // the group.
            MergeDuplicates(validPts, duplicateTolerance,
                out double[] px, out double[] py, out double[] pz,
                out int[] origToMerged, out int[] firstOrig);

            int n = firstOrig.Length;
            if (n < 4)
                throw new ArgumentException("At least four distinct, finite points are required.", nameof(points));

            // Merged index -> index into the ORIGINAL input array (first occurrence).
            var mergedToInput = new int[n];
            // firstOrig indexes validPts, so it has to pass through validOrig as well. If input 1
            // is invalid, validOrig is [0, 2, 3, ...], and valid entry 2 maps to input 3.
            for (int m = 0; m < n; m++)
                mergedToInput[m] = validOrig[firstOrig[m]];

            // Original input index -> merged index, init -1; valid ones set from origToMerged.
            var origToMergedFull = new int[inputCount];
            // Invalid inputs keep -1 in OriginalToMerged, and points merged into one group all
            // share that group's index.
            for (int i = 0; i < inputCount; i++)
                origToMergedFull[i] = -1;
            for (int v = 0; v < origToMerged.Length; v++)
                origToMergedFull[validOrig[v]] = origToMerged[v];

            // The Hilbert order only sets the insertion sequence. Tetrahedra still refer to points
            // by merged index, since they are later read through vertices[t.A] and similar.
            int[] seed = HilbertSort.SortedIndices(px, py, pz, n);
            var builder = new DelaunayBuilder(px, py, pz, n);
            builder.Build(seed, token);

            var vertices = new Point3d[n];
            for (int i = 0; i < n; i++)
                vertices[i] = new Point3d(px[i], py[i], pz[i]);

            BoundingBox box;
            if (clipBox.HasValue)
            {
                box = clipBox.Value;
                // MakeValid reorders swapped corners, and a false result means the box could not
                // be made valid.
                if (!box.MakeValid())
                    throw new ArgumentException("The clip box must be a valid box.", nameof(clipBox));
                // IsDegenerate returns how many box dimensions are flat within the tolerance, so a
                // box that is flat in even one direction is rejected.
                if (box.IsDegenerate(0.1 * duplicateTolerance) > 0)
                    throw new ArgumentException("The clip box must be a non-degenerate box.", nameof(clipBox));
            }
            else
            {
                // The default box is the merged points' axis-aligned bounds, grown on every side
                // by a tenth of their diagonal. For example, extents 3 × 4 × 0 give a diagonal of
                // 5 and a margin of 0.5, so a planar cloud still gets a box 1 unit thick in z.
                double minX = px[0], maxX = px[0], minY = py[0], maxY = py[0], minZ = pz[0], maxZ = pz[0];
                for (int i = 1; i < n; i++)
                {
                    if (px[i] < minX) minX = px[i];
                    if (px[i] > maxX) maxX = px[i];
                    if (py[i] < minY) minY = py[i];
                    if (py[i] > maxY) maxY = py[i];
                    if (pz[i] < minZ) minZ = pz[i];
                    if (pz[i] > maxZ) maxZ = pz[i];
                }
                double dx = maxX - minX, dy = maxY - minY, dz = maxZ - minZ;
                double padding = 0.1 * Math.Sqrt(dx * dx + dy * dy + dz * dz);
                // Lower bounds of 1e-3 and ten times the duplicate tolerance are combined with the
                // diagonal-based margin through Maths.Max, which keeps the margin from becoming
                // tiny for a very small spread of points.
                padding = Maths.Max(padding, 1e-3, 10.0 * duplicateTolerance);
                box = new BoundingBox(
                    minX - padding, minY - padding, minZ - padding,
                    maxX + padding, maxY + padding, maxZ + padding);
            }

            // Both tolerances scale with the clip box, so the clipper behaves the same at any
            // model size. A box diagonal of 1000 gives 1e-6 for each.
            double diag = box.Diagonal.Length;
            // "On the plane" and "same location" thresholds derived from the clip box.
            double epsOn = 1e-9 * diag;
            double weldEps = 1e-9 * diag;

            bool wantCells = outputs.HasFlag(DelaunayVoronoiOutputs.VoronoiCells);
            bool wantVEdges = outputs.HasFlag(DelaunayVoronoiOutputs.VoronoiEdges);
            bool wantDEdges = outputs.HasFlag(DelaunayVoronoiOutputs.DelaunayEdges);
            bool wantTets = outputs.HasFlag(DelaunayVoronoiOutputs.Tets);
            bool wantMeshes = outputs.HasFlag(DelaunayVoronoiOutputs.DelaunayMeshes);
            bool wantAdj = outputs.HasFlag(DelaunayVoronoiOutputs.Adjacency);
            bool wantTopo = outputs.HasFlag(DelaunayVoronoiOutputs.DelaunayEdgeTopology);

            Mesh[] meshesByMerged = null;
            Line[] voronoiEdges = null;
            // Cells and Voronoi edges both need the clipped cells, so a single parallel pass
            // produces both. When neither output is requested, the adjacency build and the
            // clipping are skipped entirely.
            if (wantCells || wantVEdges)
            {
                // Offsets and Neighbors are read concurrently by all workers and are never written
                // during the loop. Point i's neighbours occupy the run from Offsets[i] to
                // Offsets[i + 1].
                var adj = Adjacency.Build(builder, n);
                // Each index i is written by exactly one iteration, so the mesh array needs no
                // lock.
                var meshes = wantCells ? new Mesh[n] : null;
                var edgeBuffers = new List<List<double>>();
                ParallelBudget.For(0, n, token,
                    // Init: fresh per-worker scratch state.
                    () => new CellState(),
                    (i, state) =>
                    {
                        var clip = state.Clipper;
                        // A false return leaves meshes[i] null and adds no edges for that point.
                        // state.Pts holds x, y, z triples and state.Faces holds polygons as lists
                        // of point numbers; both are the same list objects on every iteration of a
                        // worker.
                        if (clip.BuildCell(i, px, py, pz, adj.Offsets, adj.Neighbors,
                                box.Min.X, box.Min.Y, box.Min.Z, box.Max.X, box.Max.Y, box.Max.Z,
                                epsOn, weldEps, state.Pts, state.Faces))
                        {
                            // The edges and the mesh have to be taken here, before the worker's
                            // next point reuses the same Pts and Faces lists.
                            if (wantVEdges)
                                CollectCellEdges(state.Faces, state.Pts, state.EdgeBuf);
                            if (wantCells)
                                meshes[i] = MeshOutput.BuildCellMesh(state.Pts, state.Faces);
                        }
                        return state;
                    },
                    // localFinally: publish this worker buffer to the shared list.
                    state =>
                    {
                        // Finalisers of different workers can run concurrently, which is why the
                        // shared list is locked. The order of buffers in it, and therefore the
                        // order of the returned Voronoi lines, can vary from run to run.
                        lock (edgeBuffers)
                            edgeBuffers.Add(state.EdgeBuf);
                    });
                meshesByMerged = meshes;
                if (wantVEdges)
                    voronoiEdges = BuildVoronoiEdges(edgeBuffers, 4.0 * weldEps);
            }

            DelaunayTet[] tets = null;
            Mesh[] meshes3d = null;
            Line[] delaunayEdges = null;
            int[][] adjacency = null;
            IndexPair[] edgeTopology = null;

            // Tetrahedra, their meshes and the Delaunay graph all come from the compacted,
            // quality-filtered set, so minTetQuality also thins DelaunayEdges and Adjacency. The
            // Voronoi pass above used the builder's unfiltered neighbours.
            if (wantTets || wantMeshes || wantDEdges || wantTopo || wantAdj)
            {
                var all = CompactTets(builder);
                var kept = FilterTetsByQuality(all, vertices, minTetQuality);
                if (wantTets)
                    tets = kept;
                if (wantMeshes)
                {
                    meshes3d = new Mesh[kept.Length];
                    // Each iteration builds a standalone mesh into its own slot, so the workers
                    // share no mutable state.
                    ParallelBudget.For(0, kept.Length, token, i =>
                    {
                        var t = kept[i];
                        meshes3d[i] = MeshOutput.BuildTetMesh(
                            vertices[t.A], vertices[t.B], vertices[t.C], vertices[t.D]);
                    });
                }
                // The neighbour lists are built once and serve all three graph outputs.
                if (wantDEdges || wantTopo || wantAdj)
                    BuildDelaunayGraphFromTets(kept, n, vertices,
                        wantDEdges, wantTopo, wantAdj,
                        out delaunayEdges, out edgeTopology, out adjacency);
            }

            // Per-original-input-index mesh array; null where cells were not built.
            Mesh[] cellsByInput = null;
            if (wantCells)
            {
                // The array is indexed by input position. Only the first input of each merged
                // group receives its cell; later duplicates and invalid inputs stay null.
                cellsByInput = new Mesh[inputCount];
                for (int m = 0; m < n; m++)
                    cellsByInput[mergedToInput[m]] = meshesByMerged[m];
            }

            return new DelaunayVoronoiResult
            {
                VoronoiCells = cellsByInput,
                Vertices = vertices,
                OriginalToMerged = origToMergedFull,
                Tets = tets,
                DelaunayMeshes = meshes3d,
                VoronoiEdges = voronoiEdges,
                DelaunayEdges = delaunayEdges,
                Adjacency = adjacency,
                DelaunayEdgeTopology = edgeTopology,
                ClipBox = box
            };
        }

        // Appends the edges of a cell's faces to the edge soup as point pairs, each
        // edge once per cell (the orientation with the lower local vertex index first).
        // Neighbouring cells emit shared edges again; BuildVoronoiEdges welds and
        // dedupes them into a set of distinct lines.
        private static void CollectCellEdges(List<int[]> faces, List<double> pts, List<double> sink)
        {
            for (int fi = 0; fi < faces.Count; fi++)
            {
                var f = faces[fi];
                for (int k = 0; k < f.Length; k++)
                {
                    int a = f[k];
                    // The index wraps from the last vertex back to the first, so a polygon with k
                    // vertices yields k edges.
                    int b = f[k + 1 == f.Length ? 0 : k + 1];
                    // Only pairs with a < b are kept. For example, face [4, 7, 2] yields 4–7 and
                    // 2–4 (the latter from the wrap-around), while 7→2 is skipped.
                    if (a >= b)
                        continue;
                    // Each edge is stored as six doubles, the record stride that BuildVoronoiEdges
                    // reads.
                    sink.Add(pts[3 * a]);
                    sink.Add(pts[3 * a + 1]);
                    sink.Add(pts[3 * a + 2]);
                    sink.Add(pts[3 * b]);
                    sink.Add(pts[3 * b + 1]);
                    sink.Add(pts[3 * b + 2]);
                }
            }
        }

        /// <summary>
        /// Welds the endpoint soup from all worker buffers into one shared point set and emits one
        /// Line per distinct welded pair. WeldPoint either snaps an endpoint to an already stored
        /// point within tol or stores it, so each welded position is the copy that arrived first.
        /// </summary>
        private static Line[] BuildVoronoiEdges(List<List<double>> buffers, double tol)
        {
            double inv = 1.0 / tol;
            double tol2 = tol * tol;
            var grid = new Dictionary<long, List<int>>(1024);
            var wx = new List<double>(1024);
            var wy = new List<double>(1024);
            var wz = new List<double>(1024);
            var seen = new HashSet<long>();
            var lines = new List<Line>(1024);
            for (int b = 0; b < buffers.Count; b++)
            {
                var buf = buffers[b];
                // The k + 5 < Count test makes sure a full six-value record remains, so an
                // incomplete tail is never read.
                for (int k = 0; k + 5 < buf.Count; k += 6)
                {
                    int ia = WeldPoint(buf[k], buf[k + 1], buf[k + 2], inv, tol2, grid, wx, wy, wz);
                    int ib = WeldPoint(buf[k + 3], buf[k + 4], buf[k + 5], inv, tol2, grid, wx, wy, wz);
                    // Edges whose two ends weld to the same point are dropped, for example a
                    // clipped edge shorter than tol.
                    if (ia == ib)
                        continue;
                    // The smaller index goes in the high 32 bits, so a–b and b–a produce the same
                    // key. Multiplying by an odd constant is a bijection on 64-bit integers, so
                    // distinct pairs still get distinct keys.
                    long key = ia < ib ? (((long)ia) << 32) | (uint)ib
                                       : (((long)ib) << 32) | (uint)ia;
                    key *= unchecked((long)0x9E3779B97F4A7C15);
                    if (seen.Add(key))
                        lines.Add(new Line(new Point3d(wx[ia], wy[ia], wz[ia]), new Point3d(wx[ib], wy[ib], wz[ib])));
                }
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Cells are tol wide, so any stored point within tol lies in one of the 27 cells around
        /// the query's cell. The first match found is returned, which is not necessarily the
        /// nearest point. Example: with tol 0.5, x = 1.2 falls in cell 2, and cells 1 to 3 are
        /// searched.
        /// </summary>
        private static int WeldPoint(double x, double y, double z, double inv, double tol2,
            Dictionary<long, List<int>> grid, List<double> wx, List<double> wy, List<double> wz)
        {
            long cx = (long)Math.Floor(x * inv);
            long cy = (long)Math.Floor(y * inv);
            long cz = (long)Math.Floor(z * inv);
            for (long dx = cx - 1; dx <= cx + 1; dx++)
                for (long dy = cy - 1; dy <= cy + 1; dy++)
                    for (long dz = cz - 1; dz <= cz + 1; dz++)
                    {
                        long key = SpatialHash(dx, dy, dz);
                        if (!grid.TryGetValue(key, out var bucket))
                            continue;
                        for (int k = 0; k < bucket.Count; k++)
                        {
                            int p = bucket[k];
                            double ex = wx[p] - x, ey = wy[p] - y, ez = wz[p] - z;
                            if (ex * ex + ey * ey + ez * ez <= tol2)
                                return p;
                        }
                    }
            // A new point is recorded only in the bucket of its own cell. Later queries find it
            // through their 27-cell search.
            int newP = wx.Count;
            wx.Add(x); wy.Add(y); wz.Add(z);
            long ck = SpatialHash(cx, cy, cz);
            if (!grid.TryGetValue(ck, out var b2))
            {
                b2 = new List<int>(2);
                grid.Add(ck, b2);
            }
            b2.Add(newP);
            return newP;
        }

        /// <summary>
        /// Mixes three cell coordinates into one dictionary key. Different cells can collide, but
        /// callers compare real distances for every bucket entry, so a collision only adds
        /// candidates to test.
        /// </summary>
        private static long SpatialHash(long x, long y, long z)
        {
            const long p1 = unchecked((long)0x9E3779B97F4A7C15);
            const long p2 = -9143259669804077943;
            const long p3 = unchecked((long)0x27D4EB2F165667C5);
            return x * p1 ^ y * p2 ^ z * p3;
        }

        private static void BuildDelaunayEdgeData(
            Adjacency adj,
            Point3d[] vertices,
            bool wantLines,
            bool wantTopology,
            out Line[] lines,
            out IndexPair[] topology)
        {
            int edgeCount = 0;
            for (int i = 0; i < vertices.Length; i++)
                for (int k = adj.Offsets[i]; k < adj.Offsets[i + 1]; k++)
                    if (adj.Neighbors[k] > i)
                        edgeCount++;

            lines = wantLines ? new Line[edgeCount] : null;
            topology = wantTopology ? new IndexPair[edgeCount] : null;

            int w = 0;
            for (int i = 0; i < vertices.Length; i++)
                for (int k = adj.Offsets[i]; k < adj.Offsets[i + 1]; k++)
                {
                    int nb = adj.Neighbors[k];
                    if (nb <= i)
                        continue;
                    if (wantLines)
                        lines[w] = new Line(vertices[i], vertices[nb]);
                    if (wantTopology)
                        topology[w] = new IndexPair(i, nb);
                    w++;
                }
        }

        /// <summary>
        /// Groups points greedily in input order: a point joins the first earlier representative
        /// within tol, or else becomes a representative itself. Distance is measured only to
        /// representatives, so with tol 1, points at x = 0, 0.8 and 1.6 form the groups {0, 0.8}
        /// and {1.6}.
        /// </summary>
        private static void MergeDuplicates(
            IList<Point3d> input,
            double tol,
            out double[] px,
            out double[] py,
            out double[] pz,
            out int[] origToMerged,
            out int[] firstOrig)
        {
            int count = input.Count;
            origToMerged = new int[count];
            var xs = new List<double>(count);
            var ys = new List<double>(count);
            var zs = new List<double>(count);
            var firsts = new List<int>(count);

            // A zero or negative tolerance switches to exact coordinate matching, which also
            // avoids dividing by zero in 1.0 / tol.
            if (tol <= 0.0)
            {
                var exact = new Dictionary<(double, double, double), int>(count);
                for (int i = 0; i < count; i++)
                {
                    var p = input[i];
                    var key = (p.X, p.Y, p.Z);
                    if (!exact.TryGetValue(key, out int m))
                    {
                        m = xs.Count;
                        exact.Add(key, m);
                        xs.Add(p.X);
                        ys.Add(p.Y);
                        zs.Add(p.Z);
                        firsts.Add(i);
                    }
                    origToMerged[i] = m;
                }
            }
            else
            {
                double tol2 = tol * tol;
                double inv = 1.0 / tol;
                var grid = new Dictionary<long, List<int>>(count);
                for (int i = 0; i < count; i++)
                {
                    var p = input[i];
                    // The grid cells are tol wide, the same layout WeldPoint uses, so the 27-cell
                    // search covers every point within tol.
                    long cx = (long)Math.Floor(p.X * inv);
                    long cy = (long)Math.Floor(p.Y * inv);
                    long cz = (long)Math.Floor(p.Z * inv);
                    int found = -1;
                    // The found < 0 test ends all three loops once a match exists, because the
                    // break below only leaves the bucket loop.
                    for (long dx = cx - 1; dx <= cx + 1 && found < 0; dx++)
                        for (long dy = cy - 1; dy <= cy + 1 && found < 0; dy++)
                            for (long dz = cz - 1; dz <= cz + 1 && found < 0; dz++)
                            {
                                long key = SpatialHash(dx, dy, dz);
                                if (!grid.TryGetValue(key, out var bucket))
                                    continue;
                                for (int k = 0; k < bucket.Count; k++)
                                {
                                    int m = bucket[k];
                                    double ex = xs[m] - p.X, ey = ys[m] - p.Y, ez = zs[m] - p.Z;
                                    if (ex * ex + ey * ey + ez * ez <= tol2)
                                    {
                                        found = m;
                                        break;
                                    }
                                }
                            }
                    if (found < 0)
                    {
                        found = xs.Count;
                        xs.Add(p.X);
                        ys.Add(p.Y);
                        zs.Add(p.Z);
                        firsts.Add(i);
                        long key = SpatialHash(cx, cy, cz);
                        if (!grid.TryGetValue(key, out var bucket))
                        {
                            bucket = new List<int>(2);
                            grid.Add(key, bucket);
                        }
                        bucket.Add(found);
                    }
                    origToMerged[i] = found;
                }
            }

            px = xs.ToArray();
            py = ys.ToArray();
            pz = zs.ToArray();
            firstOrig = firsts.ToArray();
        }

        // Keep only real tetrahedra (no ghost vertices), remapping alives to a dense
        // index range, and rewire all four neighbour links through the remap.
        private static DelaunayTet[] CompactTets(DelaunayBuilder builder)
        {
            // Slot count includes slots that are no longer alive, so remap must cover every slot.
            int slots = builder.TetSlotCount;
            var remap = new int[slots];
            for (int i = 0; i < slots; i++)
                remap[i] = -1;

            int keptCount = 0;
            // Dense indices are assigned in slot order, so kept tetrahedra keep the builder's
            // relative order.
            for (int t = 0; t < slots; t++)
            {
                if (!builder.IsAlive(t))
                    continue;
                var tet = builder.GetTet(t);
                if (DelaunayBuilder.IsGhost(ref tet))
                    continue;
                remap[t] = keptCount++;
            }

            var tets = new DelaunayTet[keptCount];
            for (int t = 0; t < slots; t++)
            {
                if (remap[t] < 0)
                    continue;
                var src = builder.GetTet(t);
                // A neighbour skipped above still holds -1 in remap, so a link to it becomes -1
                // and marks a hull face.
                var dst = new DelaunayTet
                {
                    A = src.V0,
                    B = src.V1,
                    C = src.V2,
                    D = src.V3,
                    N0 = remap[src.N0],
                    N1 = remap[src.N1],
                    N2 = remap[src.N2],
                    N3 = remap[src.N3]
                };
                tets[remap[t]] = dst;
            }
            return tets;
        }

        // Normalised quality in [0, 1]: sqrt(2) * |6V| / rms^3, where rms is the
        // root-mean-square edge length. 1 = regular tetrahedron, 0 = degenerate/sliver.
        public static double TetQuality(Point3d a, Point3d b, Point3d c, Point3d d)
        {
            double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z;
            double vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
            double wx = d.X - a.X, wy = d.Y - a.Y, wz = d.Z - a.Z;
            // det is the triple product, six times the signed volume. Taking its absolute value
            // makes the quality independent of vertex order.
            double det = ux * (vy * wz - vz * wy) - uy * (vx * wz - vz * wx) + uz * (vx * wy - vy * wx);
            double vol = Math.Abs(det);
            // Standard ratio: 1 for a regular tetrahedron, ->0 for slivers,
            // so a `minTetQuality` threshold reads "keep tets better than x".
            double sum = ux * ux + uy * uy + uz * uz
                       + vx * vx + vy * vy + vz * vz
                       + wx * wx + wy * wy + wz * wz
                       + b.DistanceToSquared(c) + b.DistanceToSquared(d) + c.DistanceToSquared(d);
            double rms = Math.Sqrt(sum / 6.0);
            // When all four points coincide, every edge length is zero; returning 0 avoids
            // dividing by zero.
            if (rms <= 0.0)
                return 0.0;
            // Example: the unit right-corner tetrahedron at the origin has |det| = 1 and squared
            // edges 1, 1, 1, 2, 2, 2 summing to 9. That gives rms = sqrt(1.5) ≈ 1.225 and a
            // quality of about 1.414 / 1.837 ≈ 0.77.
            return Math.Sqrt(2.0) * vol / (rms * rms * rms);
        }

        private static DelaunayTet[] FilterTetsByQuality(DelaunayTet[] tets, Point3d[] vertices, double minQuality)
        {
            // With no threshold, or when every tetrahedron passes, the same array instance is
            // returned without copying.
            if (minQuality <= 0.0)
                return tets;
            var remap = new int[tets.Length];
            int keptCount = 0;
            for (int i = 0; i < tets.Length; i++)
            {
                var t = tets[i];
                double q = TetQuality(vertices[t.A], vertices[t.B], vertices[t.C], vertices[t.D]);
                // A tetrahedron exactly at the threshold is kept, and kept tetrahedra receive
                // consecutive new indices in their existing order.
                remap[i] = q >= minQuality ? keptCount++ : -1;
            }
            if (keptCount == tets.Length)
                return tets;
            var kept = new DelaunayTet[keptCount];
            for (int i = 0; i < tets.Length; i++)
            {
                if (remap[i] < 0)
                    continue;
                var t = tets[i];
                // A link to a dropped tetrahedron becomes -1, just like a hull link. The >= 0 test
                // keeps existing -1 links from indexing remap.
                t.N0 = t.N0 >= 0 ? remap[t.N0] : -1;
                t.N1 = t.N1 >= 0 ? remap[t.N1] : -1;
                t.N2 = t.N2 >= 0 ? remap[t.N2] : -1;
                t.N3 = t.N3 >= 0 ? remap[t.N3] : -1;
                kept[remap[i]] = t;
            }
            return kept;
        }

        // Builds the Delaunay edge graph from the filtered tetrahedra. Neighbour
        // lists are sorted and deduplicated per vertex; each edge is emitted once,
        // as (i, j) with j > i.
        private static void BuildDelaunayGraphFromTets(
            DelaunayTet[] tets,
            int vertexCount,
            Point3d[] vertices,
            bool wantLines,
            bool wantTopology,
            bool wantAdjacency,
            out Line[] lines,
            out IndexPair[] topology,
            out int[][] adjacency)
        {
            // Lists are created lazily by AddEdge, so a vertex that belongs to no kept tetrahedron
            // stays null.
            var neighbors = new List<int>[vertexCount];
            for (int t = 0; t < tets.Length; t++)
            {
                var tet = tets[t];
                // Each tetrahedron adds its six edges in both directions, so an edge shared by
                // several tetrahedra is recorded repeatedly until the dedupe below.
                AddEdge(neighbors, tet.A, tet.B);
                AddEdge(neighbors, tet.A, tet.C);
                AddEdge(neighbors, tet.A, tet.D);
                AddEdge(neighbors, tet.B, tet.C);
                AddEdge(neighbors, tet.B, tet.D);
                AddEdge(neighbors, tet.C, tet.D);
            }

            adjacency = wantAdjacency ? new int[vertexCount][] : null;

            int edgeCount = 0;
            for (int i = 0; i < vertexCount; i++)
            {
                var list = neighbors[i];
                // A null list can occur once quality filtering removes every tetrahedron around a
                // vertex. That vertex still gets an empty row, so Adjacency keeps one entry per
                // merged vertex.
                if (list == null)
                {
                    if (wantAdjacency)
                        adjacency[i] = Array.Empty<int>();
                    continue;
                }
                // Sorting lets duplicates be removed in place. For example, [5, 2, 5, 9, 2] sorts
                // to [2, 2, 5, 5, 9] and compacts to [2, 5, 9].
                list.Sort();
                int w = 0;
                for (int k = 0; k < list.Count; k++)
                {
                    if (k == 0 || list[k] != list[k - 1])
                        list[w++] = list[k];
                }
                list.RemoveRange(w, list.Count - w);
                if (wantAdjacency)
                    adjacency[i] = list.ToArray();
                // Counting only neighbours larger than i counts each undirected edge exactly once.
                for (int k = 0; k < list.Count; k++)
                    if (list[k] > i)
                        edgeCount++;
            }

            lines = wantLines ? new Line[edgeCount] : null;
            topology = wantTopology ? new IndexPair[edgeCount] : null;

            // This second pass must apply the same nb > i rule as the count above, so w2 ends
            // exactly at edgeCount. Edges come out ordered by i, then by neighbour.
            int w2 = 0;
            for (int i = 0; i < vertexCount; i++)
            {
                var list = neighbors[i];
                if (list == null)
                    continue;
                for (int k = 0; k < list.Count; k++)
                {
                    int nb = list[k];
                    if (nb <= i)
                        continue;
                    if (wantLines)
                        lines[w2] = new Line(vertices[i], vertices[nb]);
                    if (wantTopology)
                        topology[w2] = new IndexPair(i, nb);
                    w2++;
                }
            }
        }

        /// <summary>
        /// Records the edge in both endpoints' lists, allocating each list on first use.
        /// </summary>
        private static void AddEdge(List<int>[] neighbors, int a, int b)
        {
            if (neighbors[a] == null)
                neighbors[a] = new List<int>();
            neighbors[a].Add(b);
            if (neighbors[b] == null)
                neighbors[b] = new List<int>();
            neighbors[b].Add(a);
        }

        /// <summary>
        /// Per-worker scratch state for the parallel per-cell build. One instance
        /// per worker via the ParallelBudget.For init delegate.
        /// </summary>
        private sealed class CellState
        {
            public readonly CellClipper Clipper = new CellClipper();
            /// <summary>
            /// x, y, z triples, which the entries in Faces index by point number.
            /// </summary>
            public readonly List<double> Pts = new List<double>(96);
            public readonly List<int[]> Faces = new List<int[]>(32);
            /// <summary>
            /// This buffer accumulates edges from every point the worker handles and is published
            /// once, in the finaliser.
            /// </summary>
            public readonly List<double> EdgeBuf = new List<double>(1024);
        }
    }
}
