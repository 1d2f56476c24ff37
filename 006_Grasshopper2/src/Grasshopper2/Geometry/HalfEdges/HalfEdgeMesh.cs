using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Grasshopper2.Geometry.HalfEdges
{
  /// <summary>
  /// A polygon mesh stored as half-edges. Half-edges 2e and 2e+1 are the two sides of edge e.
  /// A half-edge with Face -1 lies on a boundary; boundary half-edges are linked into loops, and
  /// a boundary vertex keeps a boundary half-edge as its outgoing one. Removed vertices, edges and
  /// faces stay in the lists as unset entries until <see cref="Compact"/>.
  /// </summary>
  public sealed class HalfEdgeMesh
  {
    private readonly List<HalfEdgeVertex> _vertices = new List<HalfEdgeVertex>();
    private readonly List<HalfEdge> _halfedges = new List<HalfEdge>();
    private readonly List<int> _faces = new List<int>();

    public HalfEdgeMesh()
    {
      Vertices = new VertexList(this);
      Halfedges = new HalfEdgeList(this);
      Faces = new FaceList(this);
    }

    /// <summary>
    /// The mesh's topology vertices become the vertices, so coincident mesh vertices are joined.
    /// Faces that would make an edge non-manifold are left out.
    /// </summary>
    internal HalfEdgeMesh(Mesh mesh) : this()
    {
      var topology = mesh.TopologyVertices;
      for (int i = 0; i < topology.Count; i++)
      {
        var p = topology[i];
        _vertices.Add(new HalfEdgeVertex(p.X, p.Y, p.Z));
      }

      var edges = new Dictionary<(int, int), int>();
      foreach (var face in mesh.Faces)
      {
        var corners = face.IsQuad ? new[] { face.A, face.B, face.C, face.D } : new[] { face.A, face.B, face.C };
        for (int i = 0; i < corners.Length; i++)
          corners[i] = topology.TopologyVertexIndex(corners[i]);
        AddFace(corners, edges);
      }

      // Boundary half-edges are linked to the next boundary half-edge around their end vertex.
      for (int h = 0; h < _halfedges.Count; h++)
      {
        if (_halfedges[h].Face >= 0) continue;
        int g = Pair(h);
        for (int guard = 0; guard < _halfedges.Count && _halfedges[g].Face >= 0; guard++)
          g = Pair(_halfedges[g].Prev);
        if (_halfedges[g].Face >= 0) continue;
        _halfedges[h].Next = g;
        _halfedges[g].Prev = h;
      }

      for (int h = 0; h < _halfedges.Count; h++)
      {
        var vertex = _vertices[_halfedges[h].Vertex];
        if (vertex.Outgoing < 0 || _halfedges[h].Face < 0)
          vertex.Outgoing = h;
      }
    }

    private void AddFace(int[] corners, Dictionary<(int, int), int> edges)
    {
      int n = corners.Length;
      var sides = new int[n];
      for (int i = 0; i < n; i++)
      {
        int a = corners[i], b = corners[(i + 1) % n];
        if (a == b) return;
        if (edges.TryGetValue((Math.Min(a, b), Math.Max(a, b)), out int e))
        {
          int h = _halfedges[2 * e].Vertex == a ? 2 * e : 2 * e + 1;
          if (_halfedges[h].Face >= 0) return;
          sides[i] = h;
        }
        else
          sides[i] = -1;
      }

      int f = _faces.Count;
      for (int i = 0; i < n; i++)
      {
        if (sides[i] >= 0) continue;
        int a = corners[i], b = corners[(i + 1) % n];
        edges[(Math.Min(a, b), Math.Max(a, b))] = _halfedges.Count / 2;
        sides[i] = _halfedges.Count;
        _halfedges.Add(new HalfEdge { Vertex = a });
        _halfedges.Add(new HalfEdge { Vertex = b });
      }
      for (int i = 0; i < n; i++)
      {
        var h = _halfedges[sides[i]];
        h.Face = f;
        h.Next = sides[(i + 1) % n];
        h.Prev = sides[(i + n - 1) % n];
      }
      _faces.Add(sides[0]);
    }

    public VertexList Vertices { get; }
    public HalfEdgeList Halfedges { get; }
    public FaceList Faces { get; }

    private static int Pair(int h) => h ^ 1;

    /// <summary>
    /// The locations of all vertices, unset ones included, in index order.
    /// </summary>
    public Point3d[] GetPositions()
    {
      var points = new Point3d[_vertices.Count];
      for (int i = 0; i < points.Length; i++)
        points[i] = _vertices[i].ToPoint3d();
      return points;
    }

    /// <summary>
    /// Removes the unset vertices, edges and faces. The others keep their order.
    /// </summary>
    public void Compact()
    {
      var vertexMap = new int[_vertices.Count];
      var vertices = new List<HalfEdgeVertex>();
      for (int i = 0; i < _vertices.Count; i++)
      {
        vertexMap[i] = _vertices[i].IsUnset ? -1 : vertices.Count;
        if (!_vertices[i].IsUnset) vertices.Add(_vertices[i]);
      }

      var halfedgeMap = new int[_halfedges.Count];
      var halfedges = new List<HalfEdge>();
      for (int h = 0; h < _halfedges.Count; h += 2)
      {
        bool unset = _halfedges[h].IsUnset;
        halfedgeMap[h] = unset ? -1 : halfedges.Count;
        halfedgeMap[h + 1] = unset ? -1 : halfedges.Count + 1;
        if (unset) continue;
        halfedges.Add(_halfedges[h]);
        halfedges.Add(_halfedges[h + 1]);
      }

      var faceMap = new int[_faces.Count];
      var faces = new List<int>();
      for (int f = 0; f < _faces.Count; f++)
      {
        faceMap[f] = _faces[f] < 0 ? -1 : faces.Count;
        if (_faces[f] >= 0) faces.Add(halfedgeMap[_faces[f]]);
      }

      foreach (var vertex in vertices)
        vertex.Outgoing = halfedgeMap[vertex.Outgoing];
      foreach (var h in halfedges)
      {
        h.Vertex = vertexMap[h.Vertex];
        h.Face = h.Face < 0 ? -1 : faceMap[h.Face];
        h.Next = halfedgeMap[h.Next];
        h.Prev = halfedgeMap[h.Prev];
      }

      _vertices.Clear(); _vertices.AddRange(vertices);
      _halfedges.Clear(); _halfedges.AddRange(halfedges);
      _faces.Clear(); _faces.AddRange(faces);
    }

    /// <summary>
    /// A mesh with one vertex per half-edge vertex (same indices). Faces of more than four corners
    /// are fanned into triangles.
    /// </summary>
    public Mesh ToRhinoMesh()
    {
      var mesh = new Mesh();
      foreach (var vertex in _vertices)
        mesh.Vertices.Add(vertex.ToPoint3d());
      for (int f = 0; f < _faces.Count; f++)
      {
        if (_faces[f] < 0) continue;
        var corners = Faces.GetFaceVertices(f);
        if (corners.Length == 3)
          mesh.Faces.AddFace(corners[0], corners[1], corners[2]);
        else if (corners.Length == 4)
          mesh.Faces.AddFace(corners[0], corners[1], corners[2], corners[3]);
        else
          for (int i = 1; i < corners.Length - 1; i++)
            mesh.Faces.AddFace(corners[0], corners[i], corners[i + 1]);
      }
      mesh.Normals.ComputeNormals();
      return mesh;
    }

    /// <summary>
    /// Sets the outgoing half-edge of a vertex to one of its boundary half-edges if it has any.
    /// </summary>
    private void PreferBoundary(int v)
    {
      foreach (int h in Vertices.GetHalfedges(v))
        if (_halfedges[h].Face < 0)
        {
          _vertices[v].Outgoing = h;
          return;
        }
    }

    private void Unset(int h)
    {
      var halfedge = _halfedges[h];
      halfedge.Vertex = -1; halfedge.Face = -1; halfedge.Next = -1; halfedge.Prev = -1;
    }

    /// <summary>
    /// Half-edge <paramref name="keep"/> takes over the place of <paramref name="gone"/> (its face
    /// and its neighbours in that face or boundary loop). Both must start at the same vertex.
    /// </summary>
    private void TakeOver(int keep, int gone)
    {
      var k = _halfedges[keep];
      var g = _halfedges[gone];
      k.Face = g.Face;
      k.Next = g.Next;
      k.Prev = g.Prev;
      _halfedges[k.Next].Prev = keep;
      _halfedges[k.Prev].Next = keep;
      if (k.Face >= 0 && _faces[k.Face] == gone) _faces[k.Face] = keep;
      if (_vertices[k.Vertex].Outgoing == gone) _vertices[k.Vertex].Outgoing = keep;
    }

    #region nested types
    /// <summary>
    /// A vertex location and the index of one half-edge starting there (-1 when unset).
    /// </summary>
    public sealed class HalfEdgeVertex
    {
      internal double X, Y, Z;
      internal int Outgoing = -1;

      internal HalfEdgeVertex(double x, double y, double z)
      {
        X = x; Y = y; Z = z;
      }

      public bool IsUnset => Outgoing < 0;
      public Point3d ToPoint3d() => new Point3d(X, Y, Z);
    }

    public sealed class VertexList
    {
      private readonly HalfEdgeMesh _mesh;
      internal VertexList(HalfEdgeMesh mesh) => _mesh = mesh;

      public int Count => _mesh._vertices.Count;
      public HalfEdgeVertex this[int index] => _mesh._vertices[index];

      /// <summary>
      /// The half-edges starting at the vertex, in order around it: each is followed by the next
      /// of the previous one's pair.
      /// </summary>
      public int[] GetHalfedges(int v)
      {
        var result = new List<int>();
        int first = _mesh._vertices[v].Outgoing;
        if (first < 0) return result.ToArray();
        int h = first;
        do
        {
          result.Add(h);
          h = _mesh._halfedges[Pair(h)].Next;
        } while (h >= 0 && h != first && result.Count <= _mesh._halfedges.Count);
        return result.ToArray();
      }

      /// <summary>
      /// The end vertices of <see cref="GetHalfedges"/>, in the same order.
      /// </summary>
      public int[] GetVertexNeighbours(int v) => Array.ConvertAll(GetHalfedges(v), h => _mesh._halfedges[Pair(h)].Vertex);

      /// <summary>
      /// The faces of <see cref="GetHalfedges"/>, in the same order; -1 where the half-edge is a
      /// boundary.
      /// </summary>
      public int[] GetVertexFaces(int v) => Array.ConvertAll(GetHalfedges(v), h => _mesh._halfedges[h].Face);

      public int GetValence(int v) => GetHalfedges(v).Length;

      public bool IsBoundary(int v) => NakedEdgeCount(v) > 0;

      /// <summary>
      /// The number of edges at the vertex with a face on one side only.
      /// </summary>
      public int NakedEdgeCount(int v)
      {
        int count = 0;
        foreach (int h in GetHalfedges(v))
          if (_mesh._halfedges[h].Face < 0 || _mesh._halfedges[Pair(h)].Face < 0)
            count++;
        return count;
      }

      public bool SetVertex(int v, Point3d point)
      {
        var vertex = _mesh._vertices[v];
        vertex.X = point.X; vertex.Y = point.Y; vertex.Z = point.Z;
        return true;
      }

      public bool MoveVertex(int v, Vector3d motion)
      {
        var vertex = _mesh._vertices[v];
        vertex.X += motion.X; vertex.Y += motion.Y; vertex.Z += motion.Z;
        return true;
      }
    }

    public sealed class HalfEdgeList
    {
      private readonly HalfEdgeMesh _mesh;
      internal HalfEdgeList(HalfEdgeMesh mesh) => _mesh = mesh;

      public int Count => _mesh._halfedges.Count;
      public HalfEdge this[int index] => _mesh._halfedges[index];

      public int GetPairHalfedge(int h) => Pair(h);

      /// <summary>
      /// True if the edge has a face on one side only.
      /// </summary>
      public bool IsBoundary(int h) => this[h].Face < 0 || this[Pair(h)].Face < 0;

      public double GetLength(int h) => _mesh._vertices[this[h].Vertex].ToPoint3d().DistanceTo(_mesh._vertices[this[Pair(h)].Vertex].ToPoint3d());

      /// <summary>
      /// The half-edge from one vertex to another, or -1 if they share no edge.
      /// </summary>
      public int FindHalfedge(int start, int end)
      {
        foreach (int h in _mesh.Vertices.GetHalfedges(start))
          if (this[Pair(h)].Vertex == end)
            return h;
        return -1;
      }

      /// <summary>
      /// Turns the edge between two triangles to join their opposite corners. False if either side
      /// is not a triangle or the corners are joined already.
      /// </summary>
      public bool FlipEdge(int h)
      {
        int p = Pair(h);
        var he = this[h];
        var pe = this[p];
        if (he.Face < 0 || pe.Face < 0) return false;
        int h1 = he.Next, h2 = he.Prev, p1 = pe.Next, p2 = pe.Prev;
        if (this[h1].Next != h2 || this[p1].Next != p2) return false;

        int a = he.Vertex, b = pe.Vertex, c = this[h2].Vertex, d = this[p2].Vertex;
        if (c == d || FindHalfedge(c, d) >= 0) return false;

        int f1 = he.Face, f2 = pe.Face;
        // (a,b,c) and (b,a,d) become (c,a,d) and (d,b,c).
        he.Vertex = d; pe.Vertex = c;
        Link(h2, p1, h, f1);
        Link(p2, h1, p, f2);
        _mesh._faces[f1] = h;
        _mesh._faces[f2] = p;
        if (_mesh._vertices[a].Outgoing == h) _mesh._vertices[a].Outgoing = p1;
        if (_mesh._vertices[b].Outgoing == p) _mesh._vertices[b].Outgoing = h1;
        return true;
      }

      private void Link(int x, int y, int z, int face)
      {
        this[x].Next = y; this[y].Next = z; this[z].Next = x;
        this[x].Prev = z; this[y].Prev = x; this[z].Prev = y;
        this[x].Face = face; this[y].Face = face; this[z].Face = face;
      }

      /// <summary>
      /// Adds a vertex at the middle of the edge and splits the triangles on either side of it.
      /// The first edge added is the other half of the split edge, followed by the edges to the
      /// opposite corners. Returns a half-edge starting at the new vertex, or -1 if a side is not a
      /// triangle.
      /// </summary>
      public int TriangleSplitEdge(int h)
      {
        int p = Pair(h);
        var he = this[h];
        var pe = this[p];
        if (he.Face >= 0 && this[he.Next].Next != he.Prev) return -1;
        if (pe.Face >= 0 && this[pe.Next].Next != pe.Prev) return -1;

        var mesh = _mesh;
        int a = he.Vertex, b = pe.Vertex;
        var mid = 0.5 * (mesh._vertices[a].ToPoint3d() + mesh._vertices[b].ToPoint3d());
        int m = mesh._vertices.Count;
        mesh._vertices.Add(new HalfEdgeVertex(mid.X, mid.Y, mid.Z));

        // h becomes a→m and p becomes m→a; x is m→b and its pair xp is b→m.
        int x = NewEdge(m, b);
        int xp = Pair(x);
        pe.Vertex = m;
        if (mesh._vertices[b].Outgoing == p) mesh._vertices[b].Outgoing = xp;

        if (he.Face >= 0)
        {
          int h1 = he.Next, h2 = he.Prev, c = this[h2].Vertex;
          int y = NewEdge(m, c);
          int f3 = mesh._faces.Count;
          mesh._faces.Add(x);
          Link(h, y, h2, he.Face);
          Link(x, h1, Pair(y), f3);
        }
        else
        {
          this[x].Face = -1;
          this[x].Next = he.Next;
          this[he.Next].Prev = x;
          he.Next = x;
          this[x].Prev = h;
        }

        if (pe.Face >= 0)
        {
          int p1 = pe.Next, p2 = pe.Prev, d = this[p2].Vertex;
          int z = NewEdge(d, m);
          int f4 = mesh._faces.Count;
          mesh._faces.Add(xp);
          Link(p, p1, z, pe.Face);
          Link(xp, Pair(z), p2, f4);
        }
        else
        {
          this[xp].Face = -1;
          this[xp].Prev = pe.Prev;
          this[pe.Prev].Next = xp;
          pe.Prev = xp;
          this[xp].Next = p;
        }

        mesh._vertices[m].Outgoing = he.Face < 0 ? x : pe.Face < 0 ? p : x;
        return x;
      }

      private int NewEdge(int start, int end)
      {
        int h = _mesh._halfedges.Count;
        _mesh._halfedges.Add(new HalfEdge { Vertex = start });
        _mesh._halfedges.Add(new HalfEdge { Vertex = end });
        return h;
      }

      /// <summary>
      /// Removes the edge by merging its end vertex into its start vertex, which keeps its place.
      /// The triangles on either side of the edge are removed. Returns a half-edge starting at the
      /// kept vertex, or -1 if the collapse would leave a non-manifold or degenerate mesh.
      /// </summary>
      public int CollapseEdge(int h)
      {
        int p = Pair(h);
        var he = this[h];
        var pe = this[p];
        if (he.IsUnset || (he.Face < 0 && pe.Face < 0)) return -1;
        if (he.Face >= 0 && this[he.Next].Next != he.Prev) return -1;
        if (pe.Face >= 0 && this[pe.Next].Next != pe.Prev) return -1;

        var mesh = _mesh;
        var vertices = mesh.Vertices;
        int a = he.Vertex, b = pe.Vertex;
        int c = he.Face >= 0 ? this[he.Prev].Vertex : -1;
        int d = pe.Face >= 0 ? this[pe.Prev].Vertex : -1;

        // Link condition: the ends may only share the corners opposite the edge.
        var shared = new HashSet<int>(vertices.GetVertexNeighbours(a));
        shared.IntersectWith(vertices.GetVertexNeighbours(b));
        shared.Remove(c);
        shared.Remove(d);
        if (shared.Count > 0) return -1;
        if (!IsBoundary(h) && vertices.IsBoundary(a) && vertices.IsBoundary(b)) return -1;
        if (he.Face >= 0 && (this[Pair(he.Next)].Face < 0 && this[Pair(he.Prev)].Face < 0 || vertices.GetValence(c) <= 3 && !vertices.IsBoundary(c))) return -1;
        if (pe.Face >= 0 && (this[Pair(pe.Next)].Face < 0 && this[Pair(pe.Prev)].Face < 0 || vertices.GetValence(d) <= 3 && !vertices.IsBoundary(d))) return -1;

        var moved = vertices.GetHalfedges(b);
        foreach (int g in moved)
          this[g].Vertex = a;

        var candidates = new List<int>();
        if (he.Face >= 0)
        {
          // (a,b,c) goes: the edge b→c (now a→c) is joined with c→a.
          int h1 = he.Next, h2 = he.Prev;
          mesh._faces[he.Face] = -1;
          TakeOverPair(h2, Pair(h1));
          candidates.Add(Pair(h2));
        }
        else
        {
          this[he.Prev].Next = he.Next;
          this[he.Next].Prev = he.Prev;
          candidates.Add(he.Next);
        }

        if (pe.Face >= 0)
        {
          // (b,a,d) goes: the edge d→b (now d→a) is joined with a→d.
          int p1 = pe.Next, p2 = pe.Prev;
          mesh._faces[pe.Face] = -1;
          TakeOverPair(p1, Pair(p2));
          candidates.Add(p1);
        }
        else
        {
          this[pe.Prev].Next = pe.Next;
          this[pe.Next].Prev = pe.Prev;
        }

        mesh.Unset(h);
        mesh.Unset(p);
        mesh._vertices[b].Outgoing = -1;

        mesh._vertices[a].Outgoing = candidates.Find(g => !this[g].IsUnset);
        mesh.PreferBoundary(a);
        if (c >= 0) mesh.PreferBoundary(c);
        if (d >= 0) mesh.PreferBoundary(d);
        return mesh._vertices[a].Outgoing;
      }

      /// <summary>
      /// Half-edge <paramref name="keep"/> takes the place of <paramref name="gone"/>; the edge of
      /// <paramref name="gone"/> is removed.
      /// </summary>
      private void TakeOverPair(int keep, int gone)
      {
        int other = Pair(gone);
        if (_mesh._vertices[this[other].Vertex].Outgoing == other)
          _mesh._vertices[this[other].Vertex].Outgoing = Pair(keep);
        _mesh.TakeOver(keep, gone);
        _mesh.Unset(gone);
        _mesh.Unset(other);
      }
    }

    public sealed class FaceList
    {
      private readonly HalfEdgeMesh _mesh;
      internal FaceList(HalfEdgeMesh mesh) => _mesh = mesh;

      public int Count => _mesh._faces.Count;

      /// <summary>
      /// The corners of the face in order, or none if the face is unset.
      /// </summary>
      public int[] GetFaceVertices(int f)
      {
        var result = new List<int>();
        int first = _mesh._faces[f];
        if (first < 0) return result.ToArray();
        int h = first;
        do
        {
          result.Add(_mesh._halfedges[h].Vertex);
          h = _mesh._halfedges[h].Next;
        } while (h != first && result.Count <= _mesh._halfedges.Count);
        return result.ToArray();
      }
    }
    #endregion
  }
}
