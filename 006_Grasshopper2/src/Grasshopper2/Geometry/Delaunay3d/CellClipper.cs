/*
 * Computes one convex Voronoi cell as a polygon mesh. BuildCell resets an axis-aligned box, then
 * ClipByPlane cuts it with the bisector plane of each neighbouring site, nearest first, until no
 * further plane can reach the cell. ExtractAndWeld then merges close vertices into the output
 * lists. The polytope is held as shared vertex arrays indexed by id plus a list of face loops;
 * each clip fills a second face buffer and swaps it in. Face lists come from and return to a pool,
 * and vertex marks use a stamp counter instead of clearing, so one instance reuses its buffers
 * across calls and serves one call at a time.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper2.Geometry.Delaunay3d
{
    internal sealed class CellClipper
    {
        /// <summary>
        /// Per-vertex coordinates, signed distance to the current plane, side class (-1, 0, 1) and
        /// stamp mark. Vertices cut away by earlier planes stay in these arrays but are no longer
        /// referenced by any face.
        /// </summary>
        private double[] _vx = new double[64];
        private double[] _vy = new double[64];
        private double[] _vz = new double[64];
        private double[] _dist = new double[64];
        private int[] _cls = new int[64];
        private int[] _capStamp = new int[64];
        /// <summary>
        /// _faces holds the current polytope's faces as vertex-id loops; _newFaces is the buffer
        /// ClipByPlane fills and then swaps in.
        /// </summary>
        private List<List<int>> _faces = new List<List<int>>(16);
        private List<List<int>> _newFaces = new List<List<int>>(16);
        private readonly Stack<List<int>> _pool = new Stack<List<int>>();
        /// <summary>
        /// Maps an edge, packed as a sorted vertex pair, to the intersection vertex made on it, so
        /// both faces sharing that edge get the same new id.
        /// </summary>
        private readonly Dictionary<long, int> _cutMap = new Dictionary<long, int>(32);
        private readonly List<int> _capVerts = new List<int>(16);
        private readonly List<int> _active = new List<int>(64);
        /// <summary>
        /// Squared neighbour distances and their neighbour ids, sorted together in BuildCell; sized
        /// by neighbour count rather than vertex count.
        /// </summary>
        private double[] _planeDist = new double[64];
        private int[] _planeOrder = new int[64];
        /// <summary>
        /// Output point index of each active vertex after welding.
        /// </summary>
        private int[] _remap = new int[64];
        private enum ClipResult { Unchanged, Clipped, Empty }
        private int _vertCount;
        /// <summary>
        /// Bumped before each marking pass, so a vertex counts as marked only when its _capStamp
        /// equals the current value; this avoids clearing _capStamp.
        /// </summary>
        private int _stamp;
        private double[] _capAngles = new double[16];
        private int[] _capIds = new int[16];
        /// <summary>
        /// Reads the neighbours of site from the compressed adjacency, entries adjOffsets[site] up
        /// to adjOffsets[site + 1] of adjNeighbors. Returns false when the cell vanishes or
        /// degenerates; otherwise returns true with outPts as flat x, y, z triples and outFaces as
        /// index loops into them.
        /// </summary>
        public bool BuildCell(int site, double[] px, double[] py, double[] pz,
                              int[] adjOffsets, int[] adjNeighbors,
                              double minX, double minY, double minZ,
                              double maxX, double maxY, double maxZ,
                              double epsOn, double weldEps,
                              List<double> outPts, List<int[]> outFaces)
        {
            double sx = px[site];
            double sy = py[site];
            double sz = pz[site];

            // InitBox must run first: it resets the vertex count and any faces left from a
            // previous call.
            InitBox(minX, minY, minZ, maxX, maxY, maxZ);

            int start = adjOffsets[site];
            int count = adjOffsets[site + 1] - start;
            if (count > _planeDist.Length)
            {
                _planeDist = new double[count];
                _planeOrder = new int[count];
            }

            for (int k = 0; k < count; k++)
            {
                int nb = adjNeighbors[start + k];
                double dx = px[nb] - sx;
                double dy = py[nb] - sy;
                double dz = pz[nb] - sz;
                _planeDist[k] = dx * dx + dy * dy + dz * dz;
                _planeOrder[k] = nb;
            }

            // Nearest neighbours first lets the loop below stop early, since closer bisectors
            // shrink the cell most and the radius bound then rules out the rest.
            Array.Sort(_planeDist, _planeOrder, 0, count);

            // maxR2 is the squared distance from the site to the farthest cell vertex, starting
            // from the 8 box corners (ids 0 to 7 after InitBox).
            double maxR2 = 0.0;
            for (int k = 0; k < 8; k++)
            {
                double dx = _vx[k] - sx;
                double dy = _vy[k] - sy;
                double dz = _vz[k] - sz;
                double r2 = dx * dx + dy * dy + dz * dz;
                if (r2 > maxR2) maxR2 = r2;
            }

            for (int k = 0; k < count; k++)
            {
                // The bisector lies half the neighbour distance from the site, at squared distance
                // 0.25 * _planeDist[k]. If that is at least maxR2, this plane and every later,
                // farther one misses the cell. Example: a neighbour at distance 4 gives 0.25 * 16
                // = 4, so with maxR2 = 3 the loop stops.
                if (0.25 * _planeDist[k] >= maxR2)
                    break;

                int nb = _planeOrder[k];
                double tx = px[nb] - sx;
                double ty = py[nb] - sy;
                double tz = pz[nb] - sz;
                double len = Math.Sqrt(tx * tx + ty * ty + tz * tz);
                // Unit normal pointing from the site to the neighbour. d is that normal dotted
                // with the midpoint, so the plane is n·x = d and positive distance means the
                // neighbour's side.
                tx /= len; ty /= len; tz /= len;

                double d = tx * (sx + px[nb]) * 0.5 + ty * (sy + py[nb]) * 0.5 + tz * (sz + pz[nb]) * 0.5;

                ClipResult r = ClipByPlane(tx, ty, tz, d, epsOn);
                if (r == ClipResult.Empty) return false;
                if (r == ClipResult.Clipped)
                {
                    if (_faces.Count == 0) return false;
                    // Only a real cut can shrink the cell, so the bound is recomputed just then.
                    maxR2 = MaxRadiusSq(sx, sy, sz);
                }
            }

            return ExtractAndWeld(weldEps, outPts, outFaces);
        }
        /// <summary>
        /// Ids 0 to 7 are the box corners. Each face loop winds counter-clockwise seen from outside
        /// the box, the same winding BuildCapLoop gives caps.
        /// </summary>
        private void InitBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        {
            _vertCount = 0;
            RecycleFaces(_faces);
            RecycleFaces(_newFaces);

            AddVertex(minX, minY, minZ);
            AddVertex(maxX, minY, minZ);
            AddVertex(maxX, maxY, minZ);
            AddVertex(minX, maxY, minZ);
            AddVertex(minX, minY, maxZ);
            AddVertex(maxX, minY, maxZ);
            AddVertex(maxX, maxY, maxZ);
            AddVertex(minX, maxY, maxZ);

            AddBoxFace(0, 3, 2, 1); // minus Z
            AddBoxFace(4, 5, 6, 7); // plus Z
            AddBoxFace(0, 1, 5, 4); // minus Y
            AddBoxFace(3, 7, 6, 2); // plus Y
            AddBoxFace(0, 4, 7, 3); // minus X
            AddBoxFace(1, 2, 6, 5); // plus X
        }
        private void AddBoxFace(int a, int b, int c, int d)
        {
            List<int> f = GetPooled();
            f.Add(a); f.Add(b); f.Add(c); f.Add(d);
            _faces.Add(f);
        }
        /// <summary>
        /// Grows every per-vertex array together by doubling, so any id below _vertCount is valid
        /// in all of them; returns the new id.
        /// </summary>
        private int AddVertex(double x, double y, double z)
        {
            if (_vertCount == _vx.Length)
            {
                int newSize = _vx.Length * 2;
                Array.Resize(ref _vx, newSize);
                Array.Resize(ref _vy, newSize);
                Array.Resize(ref _vz, newSize);
                Array.Resize(ref _dist, newSize);
                Array.Resize(ref _cls, newSize);
                Array.Resize(ref _capStamp, newSize);
                Array.Resize(ref _remap, newSize);
            }
            _vx[_vertCount] = x;
            _vy[_vertCount] = y;
            _vz[_vertCount] = z;
            return _vertCount++;
        }
        /// <summary>
        /// Gathers each vertex id used by at least one current face exactly once into _active,
        /// using the stamp mark.
        /// </summary>
        private void CollectActive()
        {
            _active.Clear();
            _stamp++;
            for (int fi = 0; fi < _faces.Count; fi++)
            {
                List<int> f = _faces[fi];
                for (int k = 0; k < f.Count; k++)
                {
                    int v = f[k];
                    if (_capStamp[v] != _stamp)
                    {
                        _capStamp[v] = _stamp;
                        _active.Add(v);
                    }
                }
            }
        }
        private double MaxRadiusSq(double sx, double sy, double sz)
        {
            double max = 0.0;
            for (int fi = 0; fi < _faces.Count; fi++)
            {
                List<int> f = _faces[fi];
                for (int k = 0; k < f.Count; k++)
                {
                    int v = f[k];
                    double dx = _vx[v] - sx;
                    double dy = _vy[v] - sy;
                    double dz = _vz[v] - sz;
                    double r2 = dx * dx + dy * dy + dz * dz;
                    if (r2 > max) max = r2;
                }
            }
            return max;
        }
        /// <summary>
        /// Classifies active vertices with tolerance eps: 1 is the neighbour's side and is removed,
        /// -1 is the site's side and is kept, and 0 is on the plane, kept, and a cap candidate.
        /// </summary>
        private ClipResult ClipByPlane(double nx, double ny, double nz, double d, double eps)
        {
            CollectActive();

            bool anyInside = false;
            bool anyOutside = false;
            for (int a = 0; a < _active.Count; a++)
            {
                int v = _active[a];
                double t = nx * _vx[v] + ny * _vy[v] + nz * _vz[v] - d;
                _dist[v] = t;
                int c = t > eps ? 1 : (t < -eps ? -1 : 0);
                _cls[v] = c;
                if (c > 0) anyInside = true;
                else if (c < 0) anyOutside = true;
            }

            // With nothing beyond the plane the cell is left as is. With nothing strictly on the
            // site's side the whole cell is removed.
            if (!anyInside) return ClipResult.Unchanged;
            if (!anyOutside)
            {
                RecycleFaces(_faces);
                return ClipResult.Empty;
            }

            // After the previous swap, _newFaces holds the old face set; returning it to the pool
            // here is what recycles it.
            RecycleFaces(_newFaces);
            _cutMap.Clear();
            bool anyOn = false;

            for (int fi = 0; fi < _faces.Count; fi++)
            {
                List<int> f = _faces[fi];
                List<int> nf = GetPooled();
                int n = f.Count;
                bool noCrossings = true;

                // Walks each edge a->b of the loop. It keeps a unless a is beyond the plane, and
                // inserts a cut vertex when the edge goes strictly from one side to the other.
                // Edges touching an on-plane vertex need no cut, because that vertex already lies
                // on the plane.
                for (int i = 0; i < n; i++)
                {
                    int a = f[i];
                    int b = f[i + 1 == n ? 0 : i + 1];
                    int ca = _cls[a];
                    int cb = _cls[b];
                    // noCrossings stays true only when every vertex of the face is on the plane,
                    // that is, when the face already lies in the cutting plane.
                    if (ca != 0) noCrossings = false;
                    if (ca <= 0) nf.Add(a);
                    if ((ca < 0 && cb > 0) || (ca > 0 && cb < 0))
                    {
                        // Puts the smaller id in the high 32 bits, so a->b and b->a give the same
                        // key.
                        long key = a < b
                            ? (((long)a) << 32) | (uint)b
                            : (((long)b) << 32) | (uint)a;
                        if (!_cutMap.TryGetValue(key, out int id))
                        {
                            // Interpolates to where the distance reaches zero. With _dist[a] = -1
                            // and _dist[b] = 3, t = -1 / -4 = 0.25, a quarter of the way from a to
                            // b.
                            double t = _dist[a] / (_dist[a] - _dist[b]);
                            id = AddVertex(
                                _vx[a] + t * (_vx[b] - _vx[a]),
                                _vy[a] + t * (_vy[b] - _vy[a]),
                                _vz[a] + t * (_vz[b] - _vz[a]));
                            _dist[id] = 0.0;
                            _cls[id] = 0;
                            _cutMap[key] = id;
                        }
                        nf.Add(id);
                    }
                }

                if (noCrossings && n >= 3) anyOn = true;

                // Removes repeated neighbours, such as an on-plane vertex followed by itself;
                // faces left with fewer than 3 vertices are dropped.
                DedupLoop(nf);
                if (nf.Count >= 3) _newFaces.Add(nf);
                else Recycle(nf);
            }

            // A face already lying in the plane closes the cut. Otherwise the on-plane vertices of
            // the new faces form the cap polygon.
            if (!anyOn)
            {
                _capVerts.Clear();
                _stamp++;
                for (int i = 0; i < _newFaces.Count; i++)
                {
                    List<int> f = _newFaces[i];
                    for (int k = 0; k < f.Count; k++)
                    {
                        int v = f[k];
                        if (_cls[v] == 0 && _capStamp[v] != _stamp)
                        {
                            _capStamp[v] = _stamp;
                            _capVerts.Add(v);
                        }
                    }
                }
                if (_capVerts.Count >= 3)
                {
                    List<int> cap = GetPooled();
                    BuildCapLoop(nx, ny, nz, cap);
                    if (cap.Count >= 3) _newFaces.Add(cap);
                    else Recycle(cap);
                }
            }

            var tmp = _faces;
            _faces = _newFaces;
            _newFaces = tmp;

            // A closed polyhedron needs at least 4 faces, so fewer means the cut left a degenerate
            // sliver.
            if (_faces.Count < 4)
            {
                RecycleFaces(_faces);
                return ClipResult.Empty;
            }

            return ClipResult.Clipped;
        }
        /// <summary>
        /// Orders cap vertices by angle around their centroid in a plane basis (u, w) with u × w =
        /// n. The loop therefore runs counter-clockwise seen from the neighbour's side, the cell's
        /// outside. Sorting by angle yields a simple loop because a plane section of a convex cell
        /// is convex.
        /// </summary>
        private void BuildCapLoop(double nx, double ny, double nz, List<int> cap)
        {
            double bx, by, bz;
            // The helper axis is chosen not nearly parallel to n, so n × b cannot come out close
            // to zero.
            if (Math.Abs(nx) < 0.9) { bx = 1.0; by = 0.0; bz = 0.0; }
            else { bx = 0.0; by = 1.0; bz = 0.0; }
            double ux = ny * bz - nz * by;
            double uy = nz * bx - nx * bz;
            double uz = nx * by - ny * bx;
            double len = Math.Sqrt(ux * ux + uy * uy + uz * uz);
            ux /= len; uy /= len; uz /= len;
            double wx = ny * uz - nz * uy;
            double wy = nz * ux - nx * uz;
            double wz = nx * uy - ny * ux;

            double cx = 0.0, cy = 0.0, cz = 0.0;
            for (int i = 0; i < _capVerts.Count; i++)
            {
                int v = _capVerts[i];
                cx += _vx[v]; cy += _vy[v]; cz += _vz[v];
            }
            double invN = 1.0 / _capVerts.Count;
            cx *= invN; cy *= invN; cz *= invN;

            int nvert = _capVerts.Count;
            // Grows to twice the needed size, to avoid regrowing on slightly larger caps.
            if (nvert > _capAngles.Length)
            {
                _capAngles = new double[nvert * 2];
                _capIds = new int[nvert * 2];
            }
            for (int i = 0; i < nvert; i++)
            {
                int v = _capVerts[i];
                double dx = _vx[v] - cx, dy = _vy[v] - cy, dz = _vz[v] - cz;
                double pu = dx * ux + dy * uy + dz * uz;
                double pw = dx * wx + dy * wy + dz * wz;
                _capAngles[i] = Math.Atan2(pw, pu);
                _capIds[i] = v;
            }
            Array.Sort(_capAngles, _capIds, 0, nvert);
            for (int i = 0; i < nvert; i++) cap.Add(_capIds[i]);
        }
        /// <summary>
        /// Walks backwards so RemoveAt leaves the unvisited indices valid. Index 0 is compared with
        /// the last entry, so a wrap-around repeat is removed too. Example: [3, 3, 5, 3] becomes
        /// [5, 3].
        /// </summary>
        private static void DedupLoop(List<int> loop)
        {
            for (int i = loop.Count - 1; i >= 0; i--)
            {
                int j = (i == 0) ? loop.Count - 1 : i - 1;
                if (loop.Count > 1 && loop[i] == loop[j])
                    loop.RemoveAt(i);
            }
        }
        /// <summary>
        /// Welds by linear search over the points already emitted, so the cost is quadratic in the
        /// vertex count. A vertex joins the first earlier point within weldEps, and the collapse
        /// can shorten faces, which are then cleaned.
        /// </summary>
        private bool ExtractAndWeld(double weldEps, List<double> outPts, List<int[]> outFaces)
        {
            outPts.Clear();
            outFaces.Clear();
            if (_faces.Count < 4) return false;

            CollectActive();
            int nact = _active.Count;
            if (nact < 4) return false;

            double weldSq = weldEps * weldEps;
            for (int i = 0; i < nact; i++)
            {
                int v = _active[i];
                double x = _vx[v], y = _vy[v], z = _vz[v];
                int found = -1;
                int n = outPts.Count / 3;
                for (int k = 0; k < n; k++)
                {
                    double dx = outPts[3 * k] - x;
                    double dy = outPts[3 * k + 1] - y;
                    double dz = outPts[3 * k + 2] - z;
                    if (dx * dx + dy * dy + dz * dz <= weldSq)
                    {
                        found = k;
                        break;
                    }
                }
                if (found < 0)
                {
                    found = n;
                    outPts.Add(x);
                    outPts.Add(y);
                    outPts.Add(z);
                }
                _remap[v] = found;
            }

            for (int fi = 0; fi < _faces.Count; fi++)
            {
                List<int> f = _faces[fi];
                // Consecutive repeats from welding are skipped as entries are added; the while
                // loop below then drops trailing entries equal to the first, which closes the
                // loop.
                var loop = new List<int>(f.Count);
                for (int k = 0; k < f.Count; k++)
                {
                    int m = _remap[f[k]];
                    if (loop.Count == 0 || loop[loop.Count - 1] != m) loop.Add(m);
                }
                while (loop.Count > 1 && loop[loop.Count - 1] == loop[0])
                    loop.RemoveAt(loop.Count - 1);
                if (loop.Count >= 3) outFaces.Add(loop.ToArray());
            }
            // Clears the outputs on failure, so a caller never receives a partial cell.
            if (outFaces.Count < 4 || outPts.Count / 3 < 4)
            {
                outPts.Clear();
                outFaces.Clear();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Pooled lists are cleared when taken, not when returned.
        /// </summary>
        private List<int> GetPooled()
        {
            if (_pool.Count > 0)
            {
                List<int> f = _pool.Pop();
                f.Clear();
                return f;
            }
            return new List<int>(8);
        }
        private void Recycle(List<int> l) { _pool.Push(l); }
        private void RecycleFaces(List<List<int>> faces)
        {
            for (int i = 0; i < faces.Count; i++) _pool.Push(faces[i]);
            faces.Clear();
        }
    }
}
