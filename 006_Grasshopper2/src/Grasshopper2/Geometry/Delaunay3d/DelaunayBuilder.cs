/*
 * Builds a 3D Delaunay tetrahedralization incrementally. Build picks four non-coplanar seed points
 * from the given order, and BuildFirstTets makes one tetrahedron wrapped by four ghost tetrahedra
 * sharing the infinite vertex INF. Insert adds each remaining point: Locate walks to it, the
 * cavity of tetrahedra in conflict with it is grown, and the cavity is refilled with tetrahedra
 * joined to the new point. Tetrahedra live in a growable slot array with a free list, so removed
 * indices are reused. Callers read results through GetTet, IsAlive, TetSlotCount and VertexTet.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Grasshopper2.Geometry.Delaunay3d
{
    internal sealed class DelaunayBuilder
    {
        public const int INF = -1;
        /// <summary>
        /// FaceV[i] lists the face opposite vertex i as an even permutation, so Orient(face, vertex
        /// i) has the sign of Orient(V0, V1, V2, V3). With tets kept positive, a point giving
        /// negative Orient against a face lies beyond that face.
        /// </summary>
        private static readonly int[][] FaceV = new int[][]
        {
            new int[] { 1, 3, 2 },
            new int[] { 0, 2, 3 },
            new int[] { 0, 3, 1 },
            new int[] { 0, 1, 2 }
        };
        /// <summary>
        /// One face of the cavity's outer surface. A, B, C are in the removed tet's face order, Out
        /// is the tet beyond it, and OutSlot is Out's slot that pointed back into the cavity.
        /// </summary>
        private struct BoundaryFace
        {
            public int A, B, C, Out, OutSlot;
        }
        /// <summary>
        /// Ni is the neighbour across the face opposite Vi; -1 means not yet linked.
        /// </summary>
        public struct Tet
        {
            public int V0, V1, V2, V3;
            public int N0, N1, N2, N3;
        }
        private readonly double[] _px;
        private readonly double[] _py;
        private readonly double[] _pz;
        private readonly int _nVerts;
        private Tet[] _tets = new Tet[64];
        private bool[] _alive = new bool[64];
        private int _tetCount;
        private readonly Stack<int> _free = new Stack<int>();
        /// <summary>
        /// Per-tet marks for the current insertion. _testStamp and _conflict cache TestTet results,
        /// and _pushStamp keeps a tet from entering the cavity stack twice.
        /// </summary>
        private int[] _testStamp = new int[64];
        private int[] _pushStamp = new int[64];
        private bool[] _conflict = new bool[64];
        private int _stamp;
        /// <summary>
        /// Fixed seed, so walks repeat exactly for the same input.
        /// </summary>
        private uint _rng = 0x9E3779B9u;
        /// <summary>
        /// A live finite tet where the next walk starts, near the point inserted last.
        /// </summary>
        private int _lastFinite;
        private readonly List<int> _cavity = new List<int>(64);
        private readonly List<int> _stack = new List<int>(64);
        private readonly List<BoundaryFace> _boundary = new List<BoundaryFace>(64);
        private readonly List<int> _newTets = new List<int>(64);
        /// <summary>
        /// Open rim edges of the new tets during one insertion, keyed by EdgeKey, with value (tet
        /// &lt;&lt; 2) | slot.
        /// </summary>
        private readonly Dictionary<long, int> _edgeMap = new Dictionary<long, int>(128);
        /// <summary>
        /// One incident tet per vertex; -1 for vertices not yet inserted.
        /// </summary>
        public int[] VertexTet { get; private set; }
        /// <summary>
        /// Counts slots including dead ones, so check IsAlive before using a slot.
        /// </summary>
        public int TetSlotCount => _tetCount;
        public DelaunayBuilder(double[] px, double[] py, double[] pz, int nVerts)
        {
            _px = px; _py = py; _pz = pz; _nVerts = nVerts;
            VertexTet = new int[nVerts];
            for (int i = 0; i < nVerts; i++) VertexTet[i] = -1;
        }
        public Tet GetTet(int i) => _tets[i];
        public bool IsAlive(int i) => _alive[i];
        /// <summary>
        /// Slot accessors for the struct fields; passing the tet by ref reads and edits the array
        /// element in place.
        /// </summary>
        public static int GetV(ref Tet t, int i)
        {
            switch (i)
            {
                case 0: return t.V0;
                case 1: return t.V1;
                case 2: return t.V2;
                default: return t.V3;
            }
        }
        private static void SetV(ref Tet t, int i, int v)
        {
            switch (i)
            {
                case 0: t.V0 = v; break;
                case 1: t.V1 = v; break;
                case 2: t.V2 = v; break;
                default: t.V3 = v; break;
            }
        }
        public static int GetN(ref Tet t, int i)
        {
            switch (i)
            {
                case 0: return t.N0;
                case 1: return t.N1;
                case 2: return t.N2;
                default: return t.N3;
            }
        }
        private static void SetN(ref Tet t, int i, int n)
        {
            switch (i)
            {
                case 0: t.N0 = n; break;
                case 1: t.N1 = n; break;
                case 2: t.N2 = n; break;
                default: t.N3 = n; break;
            }
        }
        public static bool IsGhost(ref Tet t)
            => t.V0 == INF || t.V1 == INF || t.V2 == INF || t.V3 == INF;
        /// <summary>
        /// Meant for ghosts only; it returns 3 when none of the first three slots hold INF.
        /// </summary>
        public static int InfSlot(ref Tet t)
        {
            if (t.V0 == INF) return 0;
            if (t.V1 == INF) return 1;
            if (t.V2 == INF) return 2;
            return 3;
        }
        private int Orient(int a, int b, int c, int d)
            => Predicates.Orient3D(_px[a], _py[a], _pz[a], _px[b], _py[b], _pz[b],
                                   _px[c], _py[c], _pz[c], _px[d], _py[d], _pz[d]);
        /// <summary>
        /// A finite tet conflicts with p when the perturbed in-sphere test is positive; vertex
        /// indices are passed along with the coordinates.
        /// </summary>
        private bool ConflictFinite(ref Tet t, int p)
            => Predicates.InSpherePerturbed(_px[t.V0], _py[t.V0], _pz[t.V0], t.V0,
                                            _px[t.V1], _py[t.V1], _pz[t.V1], t.V1,
                                            _px[t.V2], _py[t.V2], _pz[t.V2], t.V2,
                                            _px[t.V3], _py[t.V3], _pz[t.V3], t.V3,
                                            _px[p], _py[p], _pz[p], p) > 0;
        /// <summary>
        /// Xorshift generator with shifts 13, 17 and 5, used only to pick the first face Locate
        /// tries.
        /// </summary>
        private uint NextRand()
        {
            uint x = _rng;
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            _rng = x;
            return x;
        }
        /// <summary>
        /// order gives the insertion sequence of point indices. The first two entries, plus the
        /// first later points that make a triangle and then a tetrahedron, seed the mesh.
        /// Cancellation is checked between insertions.
        /// </summary>
        public void Build(int[] order, CancellationToken token = default)
        {
            int n = order.Length;
            if (n < 4) throw new ArgumentException("At least 4 distinct points are required.");
            int a0 = order[0], a1 = order[1];
            int off2 = -1;
            for (int k = 2; k < n; k++)
            {
                int c = order[k];
                if (!Predicates.Collinear(_px[a0], _py[a0], _pz[a0],
                                          _px[a1], _py[a1], _pz[a1],
                                          _px[c], _py[c], _pz[c]))
                {
                    off2 = k;
                    break;
                }
            }
            if (off2 < 0) throw new ArgumentException("All input points are collinear; a 3D Delaunay tetrahedralization does not exist.");
            int a2 = order[off2];
            int off3 = -1;
            for (int k = 2; k < n; k++)
            {
                if (k == off2) continue;
                int c = order[k];
                if (Orient(a0, a1, a2, c) != 0)
                {
                    off3 = k;
                    break;
                }
            }
            if (off3 < 0) throw new ArgumentException("All input points are coplanar; a 3D Delaunay tetrahedralization does not exist.");
            int a3 = order[off3];
            // Swapping a1 and a2 flips the sign, giving the seed tet the positive orientation
            // FaceV relies on.
            if (Orient(a0, a1, a2, a3) < 0)
            {
                int tmp = a1; a1 = a2; a2 = tmp;
            }
            BuildFirstTets(a0, a1, a2, a3);
            // Starts at 2 and skips the two seed positions, because a0 and a1 are order[0] and
            // order[1].
            for (int k = 2; k < n; k++)
            {
                token.ThrowIfCancellationRequested();
                if (k == off2 || k == off3) continue;
                Insert(order[k]);
            }
        }
        /// <summary>
        /// Slot 0 becomes the finite tet and slots 1 to 4 its ghosts. Each ghost copies one face
        /// with two vertices swapped, so its hull face points away from the finite tet, and stores
        /// INF in slot 3.
        /// </summary>
        private void BuildFirstTets(int a, int b, int c, int d)
        {
            _tetCount = 0;
            int sm = AllocTet();
            _tets[sm] = new Tet
            {
                V0 = a, V1 = b, V2 = c, V3 = d,
                N0 = -1, N1 = -1, N2 = -1, N3 = -1
            };
            for (int i = 0; i < 4; i++)
            {
                int va = GetV(ref _tets[sm], FaceV[i][0]);
                int vb = GetV(ref _tets[sm], FaceV[i][1]);
                int vc = GetV(ref _tets[sm], FaceV[i][2]);
                int g = AllocTet();
                _tets[g] = new Tet
                {
                    V0 = va, V1 = vc, V2 = vb, V3 = INF,
                    N0 = -1, N1 = -1, N2 = -1, N3 = -1
                };
            }
            // Every face of the five tets occurs twice. The first sighting stores (tet << 2) |
            // slot under the sorted vertex triple; the second links both sides and removes the
            // key.
            var sharedKeyToSlot = new Dictionary<ValueTuple<int, int, int>, int>(32);
            for (int t = 0; t < 5; t++)
            {
                for (int f = 0; f < 4; f++)
                {
                    int va = GetV(ref _tets[t], FaceV[f][0]);
                    int vb = GetV(ref _tets[t], FaceV[f][1]);
                    int vc = GetV(ref _tets[t], FaceV[f][2]);
                    var key = SortedTriple(va, vb, vc);
                    if (sharedKeyToSlot.TryGetValue(key, out int enc))
                    {
                        int other = enc >> 2;
                        int otherSlot = enc & 3;
                        SetN(ref _tets[t], f, other);
                        SetN(ref _tets[other], otherSlot, t);
                        sharedKeyToSlot.Remove(key);
                    }
                    else
                    {
                        sharedKeyToSlot[key] = (t << 2) | f;
                    }
                }
            }
            VertexTet[a] = sm;
            VertexTet[b] = sm;
            VertexTet[c] = sm;
            VertexTet[d] = sm;
            _lastFinite = sm;
        }
        /// <summary>
        /// Three compare-and-swap steps sort any order of three ints.
        /// </summary>
        private static ValueTuple<int, int, int> SortedTriple(int a, int b, int c)
        {
            int x = a, y = b, z = c;
            if (x > y) { int tt = x; x = y; y = tt; }
            if (y > z) { int tt = y; y = z; z = tt; }
            if (x > y) { int tt = x; x = y; y = tt; }
            return new ValueTuple<int, int, int>(x, y, z);
        }
        /// <summary>
        /// Results are memoized per insertion through _stamp. A ghost conflicts when p is strictly
        /// outside its hull face. When p is coplanar with that face, the answer comes from the
        /// finite tet across it.
        /// </summary>
        private bool TestTet(int t, int p)
        {
            if (_testStamp[t] == _stamp) return _conflict[t];
            _testStamp[t] = _stamp;
            bool res;
            if (IsGhost(ref _tets[t]))
            {
                int slot = InfSlot(ref _tets[t]);
                int[] fv = FaceV[slot];
                int x = GetV(ref _tets[t], fv[0]);
                int y = GetV(ref _tets[t], fv[1]);
                int z = GetV(ref _tets[t], fv[2]);
                int o = Orient(x, y, z, p);
                if (o > 0)
                    res = true;
                else if (o < 0)
                    res = false;
                else
                {
                    int other = GetN(ref _tets[t], slot);
                    res = TestTet(other, p);
                }
            }
            else
            {
                res = ConflictFinite(ref _tets[t], p);
            }
            _conflict[t] = res;
            return res;
        }
        /// <summary>
        /// Visibility walk. It steps through a face that p lies beyond, trying faces from a random
        /// start to break cycles. It returns a tet with no such face, or the first ghost reached
        /// once p is outside the hull. The guard bounds the walk at 8 steps per tet plus 64.
        /// </summary>
        private int Locate(int p)
        {
            int t = _lastFinite;
            long guard = 8L * _tetCount + 64L;
            while (guard-- > 0)
            {
                uint rand = NextRand();
                int startSlot = (int)(rand & 3u);
                int nextTet = -1;
                for (int i = 0; i < 4; i++)
                {
                    int slot = (startSlot + i) & 3;
                    int[] fv = FaceV[slot];
                    int va = GetV(ref _tets[t], fv[0]);
                    int vb = GetV(ref _tets[t], fv[1]);
                    int vc = GetV(ref _tets[t], fv[2]);
                    if (Orient(va, vb, vc, p) < 0)
                    {
                        nextTet = GetN(ref _tets[t], slot);
                        break;
                    }
                }
                if (nextTet < 0)
                    return t;
                if (IsGhost(ref _tets[nextTet]))
                    return nextTet;
                t = nextTet;
            }
            throw new InvalidOperationException("DelaunayBuilder: point location failed to terminate.");
        }
        private void Insert(int p)
        {
            int start = Locate(p);
            // A new stamp invalidates the cached conflict tests and cavity marks from the previous
            // point.
            _stamp++;
            // If the located tet fails the conflict test, a bounded breadth-first search around it
            // looks for one that passes.
            if (!TestTet(start, p))
                start = FindConflictFallback(start, p);
            _cavity.Clear();
            _stack.Clear();
            _boundary.Clear();
            _stack.Add(start);
            _pushStamp[start] = _stamp;
            // Depth-first flood through conflicting neighbours. Each face leading to a
            // non-conflicting neighbour is recorded as part of the cavity's outer surface.
            while (_stack.Count > 0)
            {
                int t = _stack[_stack.Count - 1];
                _stack.RemoveAt(_stack.Count - 1);
                _cavity.Add(t);
                for (int i = 0; i < 4; i++)
                {
                    int nb = GetN(ref _tets[t], i);
                    if (TestTet(nb, p))
                    {
                        if (_pushStamp[nb] != _stamp)
                        {
                            _pushStamp[nb] = _stamp;
                            _stack.Add(nb);
                        }
                    }
                    else
                    {
                        int[] fv = FaceV[i];
                        var bf = new BoundaryFace
                        {
                            A = GetV(ref _tets[t], fv[0]),
                            B = GetV(ref _tets[t], fv[1]),
                            C = GetV(ref _tets[t], fv[2]),
                            Out = nb,
                            OutSlot = FindSlot(nb, t)
                        };
                        _boundary.Add(bf);
                    }
                }
            }
            // Cavity slots are freed before the new tets are allocated, so AllocTet reuses them.
            // The boundary data was already copied into _boundary, and Out tets are never in the
            // cavity.
            for (int i = 0; i < _cavity.Count; i++)
            {
                int t = _cavity[i];
                _alive[t] = false;
                _free.Push(t);
            }
            _newTets.Clear();
            _edgeMap.Clear();
            int newFinite = -1;
            for (int i = 0; i < _boundary.Count; i++)
            {
                var bf = _boundary[i];
                int nt = AllocTet();
                // Slot 3 keeps the boundary face and links to Out, so p takes the place of the
                // removed tet's opposite vertex. Slots 0 to 2 each hold p and one rim edge, and
                // StitchRim links each to the other new tet sharing that edge.
                _tets[nt] = new Tet
                {
                    V0 = bf.A, V1 = bf.B, V2 = bf.C, V3 = p,
                    N0 = -1, N1 = -1, N2 = -1, N3 = bf.Out
                };
                SetN(ref _tets[bf.Out], bf.OutSlot, nt);
                _newTets.Add(nt);
                StitchRim(nt, 0, bf.B, bf.C);
                StitchRim(nt, 1, bf.A, bf.C);
                StitchRim(nt, 2, bf.A, bf.B);
                // Only finite boundary faces update VertexTet and _lastFinite, which keeps the
                // walk start finite. VertexTet[p] ends at the last new tet, which may be a ghost.
                if (bf.A != INF && bf.B != INF && bf.C != INF)
                {
                    VertexTet[bf.A] = nt;
                    VertexTet[bf.B] = nt;
                    VertexTet[bf.C] = nt;
                    if (newFinite < 0) newFinite = nt;
                }
                VertexTet[p] = nt;
            }
            // Each rim edge belongs to two boundary faces, so on a closed cavity surface every key
            // has been matched and removed.
            if (_edgeMap.Count != 0)
                throw new InvalidOperationException("DelaunayBuilder: cavity boundary was not a closed surface.");
            // A new ghost's face opposite INF is a new hull face. If the finite vertex across it
            // gives positive Orient, V0/V1 and N0/N1 are swapped together. This restores the rule
            // TestTet relies on: Orient(hull face, finite side) < 0, so a positive value means
            // outside.
            for (int i = 0; i < _newTets.Count; i++)
            {
                int nt = _newTets[i];
                if (!IsGhost(ref _tets[nt])) continue;
                int slot = InfSlot(ref _tets[nt]);
                int[] fv = FaceV[slot];
                int x = GetV(ref _tets[nt], fv[0]);
                int y = GetV(ref _tets[nt], fv[1]);
                int z = GetV(ref _tets[nt], fv[2]);
                int nb = GetN(ref _tets[nt], slot);
                int far = OppositeVertex(nb, x, y, z);
                int o = Orient(x, y, z, far);
                if (o == 0)
                    throw new InvalidOperationException("DelaunayBuilder: degenerate hull face witness.");
                if (o > 0)
                {
                    Tet tt = _tets[nt];
                    int tmp = tt.V0; tt.V0 = tt.V1; tt.V1 = tmp;
                    int tmpn = tt.N0; tt.N0 = tt.N1; tt.N1 = tmpn;
                    _tets[nt] = tt;
                }
            }
            if (newFinite >= 0) _lastFinite = newFinite;
        }
        /// <summary>
        /// slot is the face of nt opposite a vertex not on edge e1-e2. Matching works like the seed
        /// setup: the first tet seen waits in _edgeMap, and the second links both.
        /// </summary>
        private void StitchRim(int nt, int slot, int e1, int e2)
        {
            long key = EdgeKey(e1, e2);
            if (_edgeMap.TryGetValue(key, out int enc))
            {
                int other = enc >> 2;
                int otherSlot = enc & 3;
                SetN(ref _tets[nt], slot, other);
                SetN(ref _tets[other], otherSlot, nt);
                _edgeMap.Remove(key);
            }
            else
            {
                _edgeMap[key] = (nt << 2) | slot;
            }
        }
        /// <summary>
        /// Shifts ids by 1, so INF (-1) maps to 0 and keys stay non-negative. Example: EdgeKey(5,
        /// -1) = (0 &lt;&lt; 32) | 6 = 6, the same as EdgeKey(-1, 5).
        /// </summary>
        private static long EdgeKey(int a, int b)
        {
            long x = a < b ? a : b;
            long y = a < b ? b : a;
            return ((x + 1L) << 32) | (y + 1L);
        }
        /// <summary>
        /// Returns the slot of tet that points at neighbor, and throws when that link is not
        /// mutual.
        /// </summary>
        private int FindSlot(int tet, int neighbor)
        {
            if (_tets[tet].N0 == neighbor) return 0;
            if (_tets[tet].N1 == neighbor) return 1;
            if (_tets[tet].N2 == neighbor) return 2;
            if (_tets[tet].N3 == neighbor) return 3;
            throw new InvalidOperationException("DelaunayBuilder: inconsistent adjacency.");
        }
        /// <summary>
        /// Returns the vertex of tet that is not on the given face. If none of the first three
        /// qualify, V3 is returned without a check.
        /// </summary>
        private int OppositeVertex(int tet, int fa, int fb, int fc)
        {
            Tet t = _tets[tet];
            if (t.V0 != fa && t.V0 != fb && t.V0 != fc) return t.V0;
            if (t.V1 != fa && t.V1 != fb && t.V1 != fc) return t.V1;
            if (t.V2 != fa && t.V2 != fb && t.V2 != fc) return t.V2;
            return t.V3;
        }
        /// <summary>
        /// Breadth-first search over at most 256 dequeued tets, skipping unlinked (-1) neighbours,
        /// that returns the first conflicting one. It shares the stamp cache with Insert, so its
        /// tests are reused there.
        /// </summary>
        private int FindConflictFallback(int start, int p)
        {
            var visited = new HashSet<int>();
            var queue = new Queue<int>();
            visited.Add(start);
            queue.Enqueue(start);
            int budget = 256;
            while (queue.Count > 0 && budget-- > 0)
            {
                int t = queue.Dequeue();
                for (int s = 0; s < 4; s++)
                {
                    int nb = GetN(ref _tets[t], s);
                    if (nb < 0) continue;
                    if (!visited.Add(nb)) continue;
                    if (TestTet(nb, p)) return nb;
                    queue.Enqueue(nb);
                }
            }
            throw new InvalidOperationException("DelaunayBuilder: failed to find a conflicting tetrahedron.");
        }
        /// <summary>
        /// Reuses freed slots first, and only otherwise extends _tetCount, doubling the tet arrays
        /// when they are full.
        /// </summary>
        private int AllocTet()
        {
            int i;
            if (_free.Count > 0)
            {
                i = _free.Pop();
            }
            else
            {
                if (_tetCount == _tets.Length) GrowTets();
                i = _tetCount++;
            }
            _alive[i] = true;
            return i;
        }
        /// <summary>
        /// Grows every tet-indexed array together; _free only holds indices already below
        /// _tetCount.
        /// </summary>
        private void GrowTets()
        {
            int size = _tets.Length * 2;
            Array.Resize(ref _tets, size);
            Array.Resize(ref _alive, size);
            Array.Resize(ref _testStamp, size);
            Array.Resize(ref _pushStamp, size);
            Array.Resize(ref _conflict, size);
        }
    }
}
