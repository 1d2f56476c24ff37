/*
 * Geometry and colouring helpers for RhinoCommon meshes: face area, edge lengths and outlines,
 * shading that rewrites vertex colours from normals and a light direction, and queries that relate
 * mesh vertices, topology vertices, edges and faces. The shading methods need vertex colours to
 * exist already (ShadeFlat creates them itself). They compute normals when the normal count
 * differs from the vertex count. The private EdgeData and FaceData structs, helped by IsWelded and
 * IsNaked, sort edge ends and face edges into welded, unwelded or naked cases and choose a
 * representative point from that.
 */
using System;
using Eto.Drawing;
using Rhino.Geometry;

namespace Grasshopper2.Extensions
{
  public static class MeshExtensionMethods
  {
    /// <summary>
    /// The half-edge form of the mesh; coincident vertices are joined.
    /// </summary>
    public static Geometry.HalfEdges.HalfEdgeMesh ToHalfEdgeMesh(this Mesh mesh) => new Geometry.HalfEdges.HalfEdgeMesh(mesh);

    public static double Area(this MeshFace face, Mesh mesh)
    {
      return face.Area(mesh, out _);
    }
    /// <summary>
    /// A triangle uses the first three boundary corners. A quad adds a second triangle over corners
    /// 0, 2 and 3, so it is split along the 0–2 diagonal.
    /// </summary>
    public static double Area(this MeshFace face, Mesh mesh, out Polyline boundary)
    {
      boundary = face.Boundary(mesh);
      var area = 0.0;

      if (face.IsTriangle || face.IsQuad)
      {
        var tri = new Triangle3d(boundary[0], boundary[1], boundary[2]);
        area += tri.Area;
      }
      if (face.IsQuad)
      {
        var tri0 = new Triangle3d(boundary[0], boundary[2], boundary[3]);
        area += tri0.Area;
      }

      return area;
    }

    public static (double, double) EdgeRange(this MeshFace face, Mesh mesh)
    {
      var min = double.PositiveInfinity;
      var max = double.NegativeInfinity;

      var boundary = face.Boundary(mesh);
      // The boundary is closed, with its last point repeating the first. So Count-1 segments cover
      // every edge, including the closing one: 3 for a triangle and 4 for a quad.
      for (var i = 0; i < boundary.Count - 1; i++)
      {
        var distance = boundary[i].DistanceTo(boundary[i + 1]);
        min = Math.Min(min, distance);
        max = Math.Max(max, distance);
      }

      return (min, max);
    }

    public static Polyline Boundary(this MeshFace face, Mesh mesh)
    {
      // Reading D is also valid for triangles, where RhinoCommon stores D equal to C.
      var l0 = mesh.Vertices.Point3dAt(face.A);
      var l1 = mesh.Vertices.Point3dAt(face.B);
      var l2 = mesh.Vertices.Point3dAt(face.C);
      var l3 = mesh.Vertices.Point3dAt(face.D);

      if (face.IsQuad)
        return new Polyline(new Point3d[] { l0, l1, l2, l3, l0 });
      else
        return new Polyline(new Point3d[] { l0, l1, l2, l0 });
    }

    public static void ShadeFlat(this Mesh mesh, params Color[] palette)
    {
      if (mesh.FaceNormals.Count != mesh.Faces.Count)
        mesh.FaceNormals.ComputeFaceNormals();

      // Unwelding at angle 0 gives every face its own vertices, so a colour set per face does not
      // blend into neighbouring faces.
      mesh.Unweld(0, true);
      // Every vertex starts with the first palette colour, and a one-colour palette stops there.
      mesh.VertexColors.CreateMonotoneMesh(palette[0].ToGdi());

      if (palette.Length == 1)
        return;

      // Seeding the generator with the face count makes the same mesh get the same colours on
      // every call.
      var random = new Random(mesh.Faces.Count);

      for (var i = 0; i < mesh.Faces.Count; i++)
      {
        var colour = palette[random.Next(palette.Length)].ToGdi();

        mesh.VertexColors[mesh.Faces[i].A] = colour;
        mesh.VertexColors[mesh.Faces[i].B] = colour;
        mesh.VertexColors[mesh.Faces[i].C] = colour;
        // For triangles D equals C, so this line writes the same colour to C again.
        mesh.VertexColors[mesh.Faces[i].D] = colour;
      }
    }

    public static void ShadeGooch(this Mesh mesh, Vector3f light)
    {
      ShadeGooch(mesh, light, Eto.Drawing.OpenColor.Yellow7, Eto.Drawing.OpenColor.Blue7);
    }
    public static void ShadeGooch(this Mesh mesh, Vector3f light, Color warm, Color cold)
    {
      // Vector3f is a struct, so unitizing changes only this local copy, not the caller's vector.
      light.Unitize();

      if (mesh.VertexColors.Count != mesh.Vertices.Count)
        throw new ArgumentException("Mesh must have valid vertex colours.");

      if (mesh.Normals.Count != mesh.Vertices.Count)
        mesh.Normals.ComputeNormals();

      for (var i = 0; i < mesh.Vertices.Count; i++)
      {
        var N = mesh.Normals[i];
        var colour = mesh.VertexColors[i].ToEto();

        var dot = (float)(N * light);
        // val maps the normal-light dot product from [-1, 1] to [0, 1]. A normal facing the light
        // gives 1, facing away gives 0, and side-on gives 0.5.
        var val = 0.5f * (1 + dot);

        // Each channel keeps 0.8 of its value. Red and green gain 0.4*val while blue gains
        // 0.4*(1-val), so areas facing the light warm and areas facing away cool. At val 1, a grey
        // of 0.5 becomes (0.8, 0.8, 0.4).
        var red = (0.2f * colour.R) + (val * 0.4f) + (0.6f * colour.R);
        var green = (0.2f * colour.G) + (val * 0.4f) + (0.6f * colour.G);
        var blue = ((1 - val) * 0.4f) + (0.2f * colour.B) + (0.6f * colour.B);

        mesh.VertexColors[i] = new Color(red, green, blue, 1.0f).ToGdi();
      }
    }

    public static void Shade360(this Mesh mesh, Vector3f light, float lit = 0.3f, float shade = 0.3f)
    {
      light.Unitize();

      if (mesh.VertexColors.Count != mesh.Vertices.Count)
        throw new ArgumentException("Mesh must have valid vertex colours.");

      if (mesh.Normals.Count != mesh.Vertices.Count)
        mesh.Normals.ComputeNormals();

      for (var i = 0; i < mesh.Vertices.Count; i++)
      {
        var N = mesh.Normals[i];
        var colour = mesh.VertexColors[i].ToEto();

        // Vertices facing the light blend toward white by dot*lit. For example, dot 0.5 with lit
        // 0.3 gives 0.15, so a red of 0.4 becomes 0.4 + 0.15*0.6 = 0.49. Vertices facing away are
        // scaled by 1 - |dot|*shade, so dot -1 with shade 0.3 keeps 70%.
        var dot = (float)(N * light);
        if (dot > 0)
        {
          var val = dot * lit;
          mesh.VertexColors[i] = new Color(colour.R + (val * (1 - colour.R)), colour.G + (val * (1 - colour.G)), colour.B + (val * (1 - colour.B)), 1.0f).ToGdi();
        }
        else
        {
          var val = 1 - (-dot * shade);
          mesh.VertexColors[i] = new Color(colour.R * val, colour.G * val, colour.B * val, 1.0f).ToGdi();
        }
      }
    }
    public static void ShadeLambertian(this Mesh mesh, Vector3f light, float lit = 0.3f, float shade = -0.3f)
    {
      light.Unitize();

      if (mesh.VertexColors.Count != mesh.Vertices.Count)
        throw new ArgumentException("Mesh must have valid vertex colours.");

      if (mesh.Normals.Count != mesh.Vertices.Count)
        mesh.Normals.ComputeNormals();

      for (var i = 0; i < mesh.Vertices.Count; i++)
      {
        var N = mesh.Normals[i];
        var colour = mesh.VertexColors[i];

        var dot = (float)(N * light);
        if (dot > 0)
        {
          // The amount runs from shade at grazing light to lit when the vertex faces the light.
          // With the defaults, dot 0.5 gives 0 and leaves the colour unchanged. Vertices facing
          // away take shade throughout.
          var val = (1 - dot) * shade + dot * lit;
          mesh.VertexColors[i] = Affect(colour, val);
        }
        else
        {
          mesh.VertexColors[i] = Affect(colour, shade);
        }
      }
    }

    /// <summary>
    /// A negative amount darkens each channel by scaling it with 1 + amount, and a positive amount
    /// blends it toward 255. Amounts at or beyond ±1 clamp to black or white, and alpha is kept. A
    /// red of 100 becomes 70 at -0.3, and 0.7*100 + 0.3*255 = 146.5, truncated to 146, at 0.3.
    /// </summary>
    static System.Drawing.Color Affect(System.Drawing.Color colour, float amount)
    {
      if (amount == 0) return colour;
      byte R, G, B;
      if (amount < 0)
      {
        if (amount <= -1.0)
          return System.Drawing.Color.FromArgb(colour.A, 0, 0, 0);
        var val = 1.0f + amount;
        R = (byte)(val * colour.R);
        G = (byte)(val * colour.G);
        B = (byte)(val * colour.B);
        return System.Drawing.Color.FromArgb(colour.A, R, G, B);
      }

      if (amount >= 1f)
        return System.Drawing.Color.FromArgb(colour.A, 255, 255, 255);

      {
        var val = 1f - amount;
        R = (byte)(val * colour.R + amount * 255);
        G = (byte)(val * colour.G + amount * 255);
        B = (byte)(val * colour.B + amount * 255);
        return System.Drawing.Color.FromArgb(colour.A, R, G, B);
      }
    }

    public static bool Touches(this MeshFace face, int vertex)
    {
      return face.A == vertex || face.B == vertex || face.C == vertex || face.D == vertex;
    }
    /// <summary>
    /// Corners run A, B, C, D in a cycle, so before and after are the neighbouring corners. For a
    /// triangle, A's before is D, which equals C, and C's after wraps to A. Without a match, both
    /// outputs are -1.
    /// </summary>
    public static bool FindNeighbours(this MeshFace face, int vertex, out int before, out int after)
    {
      if (face.A == vertex)
      {
        after = face.B;
        before = face.D;
        return true;
      }
      else if (face.B == vertex)
      {
        before = face.A;
        after = face.C;
        return true;
      }
      else if (face.C == vertex)
      {
        before = face.B;
        after = face.IsTriangle ? face.A : face.D;
        return true;
      }
      else if (face.IsQuad && face.D == vertex)
      {
        before = face.C;
        after = face.A;
        return true;
      }

      before = -1;
      after = -1;
      return false;
    }
    /// <summary>
    /// Mesh vertex indices are first mapped to topology vertices, so coincident but separate mesh
    /// vertices find the same edge. A negative result means no edge joins them, and IsWelded relies
    /// on that.
    /// </summary>
    public static int FindEdge(this Mesh mesh, int vertexA, int vertexB)
    {
      var topoA = mesh.TopologyVertices.TopologyVertexIndex(vertexA);
      var topoB = mesh.TopologyVertices.TopologyVertexIndex(vertexB);
      return mesh.TopologyEdges.GetEdgeIndex(topoA, topoB);
    }
    /// <summary>
    /// Passing the topological end test is not enough. One of the edge's faces must reference this
    /// exact mesh vertex index, so a coincident vertex owned by a face across an unwelded seam does
    /// not count.
    /// </summary>
    public static bool EdgeTouchesVertex(this Mesh mesh, int edgeIndex, int vertexIndex)
    {
      var topo = mesh.TopologyVertices.TopologyVertexIndex(vertexIndex);
      var ends = mesh.TopologyEdges.GetTopologyVertices(edgeIndex);
      if (ends.I != topo && ends.J != topo)
        return false;

      var edge = mesh.TopologyEdges.GetConnectedFaces(edgeIndex);
      foreach (var faceIndex in edge)
      {
        var face = mesh.Faces[faceIndex];
        if (face.Touches(vertexIndex))
          return true;
      }
      return false;
    }

    internal static int CollapseEdgesAndFaces(this Mesh mesh, int[] edges, int[] faces, bool cleanUp)
    {
      var collapsed = 0;

      foreach (var edge in edges)
      {
        if (mesh.TopologyEdges.EdgeLine(edge).Length < 1e-32)
          continue;

        var connectedFaces = mesh.TopologyEdges.GetConnectedFaces(edge);
        var topVert = mesh.TopologyEdges.GetTopologyVertices(edge);
        mesh.TopologyVertices.MeshVertexIndices(topVert.I);
        mesh.TopologyVertices.MeshVertexIndices(topVert.J);
      }

      return collapsed;
    }

    enum TopoType { Welded, Unwelded, Naked }

    /// <summary>
    /// Describes one topology edge. For an edge of near-zero length, Edge is -1, Locus is unset and
    /// the vertex arrays are null.
    /// </summary>
    struct EdgeData
    {
      public readonly int Edge;
      public readonly Point3d Locus;

      public readonly TopoType Ta, Tb;
      public readonly int[] Va, Vb;

      public EdgeData(Mesh mesh, int ei)
      {
        Edge = ei;

        // find top edge
        var line = mesh.TopologyEdges.EdgeLine(ei);
        if (line.Length < 1e-32)
        {
          Edge = -1;
          Locus = Point3d.Unset;
          Ta = TopoType.Welded; Tb = TopoType.Welded;
          Va = null; Vb = null;
          return;
        }

        // find top and mesh vertices
        var iv = mesh.TopologyEdges.GetTopologyVertices(ei);
        Va = mesh.TopologyVertices.MeshVertexIndices(iv.I);
        Vb = mesh.TopologyVertices.MeshVertexIndices(iv.J);

        // determine vertex states
        Ta = TopoType.Welded; Tb = TopoType.Welded;
        // An end is Unwelded when its topology vertex stands for several mesh vertices. Otherwise
        // it is Naked when it touches a one-face edge, and Welded if neither holds.
        if (Va.Length > 1)
          Ta = TopoType.Unwelded;
        else if (IsNaked(mesh, iv.I))
          Ta = TopoType.Naked;

        if (Vb.Length > 1)
          Tb = TopoType.Unwelded;
        else if (IsNaked(mesh, iv.J))
          Tb = TopoType.Naked;

        // determine vertex locus
        if (Ta == Tb)
        {
          Locus = line.PointAt(0.5);
        }
        else
        {
          // When the two ends differ in type, the locus snaps to one end, preferring Unwelded over
          // Naked over Welded. For example, a Welded end with a Naked end gives the Naked end's
          // point.
          if (Ta == TopoType.Welded)
            Locus = mesh.Vertices.Point3dAt(Vb[0]);
          else if (Tb == TopoType.Welded)
            Locus = mesh.Vertices.Point3dAt(Va[0]);
          else if (Ta == TopoType.Naked)
            Locus = mesh.Vertices.Point3dAt(Vb[0]);
          else if (Tb == TopoType.Naked)
            Locus = mesh.Vertices.Point3dAt(Va[0]);
          else
            Locus = line.PointAt(0.5);
        }
      }
    }
    /// <summary>
    /// For triangles, Centre depends on which edges are welded. If all or none are welded, it is
    /// the centroid. If exactly one edge is unwelded, it is that edge's midpoint. If two edges are
    /// unwelded, it is their shared corner. Faces that are neither triangles nor quads get Face -1.
    /// </summary>
    struct FaceData
    {
      public readonly int Face;
      public readonly Point3d Centre;
      public readonly int[] Vertices;

      public FaceData(Mesh mesh, int fi)
      {
        Face = fi;
        Centre = Point3d.Unset;

        var face = mesh.Faces[fi];

        if (face.IsTriangle)
        {
          Vertices = new[] { face.A, face.B, face.C };

          var wAB = IsWelded(mesh, face.A, face.B);
          var wBC = IsWelded(mesh, face.B, face.C);
          var wCA = IsWelded(mesh, face.C, face.A);

          if (wAB && wBC && wCA || !wAB && !wBC && !wCA)
            Centre =
                (1.0 / 3.0) * mesh.Vertices.Point3dAt(face.A) +
                (1.0 / 3.0) * mesh.Vertices.Point3dAt(face.B) +
                (1.0 / 3.0) * mesh.Vertices.Point3dAt(face.C);
          else if (!wAB && wBC && wCA)
            Centre =
                0.5 * mesh.Vertices.Point3dAt(face.A) +
                0.5 * mesh.Vertices.Point3dAt(face.B);
          else if (wAB && !wBC && wCA)
            Centre =
                0.5 * mesh.Vertices.Point3dAt(face.B) +
                0.5 * mesh.Vertices.Point3dAt(face.C);
          else if (wAB && wBC && !wCA)
            Centre =
                0.5 * mesh.Vertices.Point3dAt(face.C) +
                0.5 * mesh.Vertices.Point3dAt(face.A);
          else if (wAB)
            Centre = mesh.Vertices.Point3dAt(face.C);
          else if (wBC)
            Centre = mesh.Vertices.Point3dAt(face.A);
          else if (wCA)
            Centre = mesh.Vertices.Point3dAt(face.B);
        }
        else if (face.IsQuad)
        {
          Vertices = new[] { face.A, face.B, face.C, face.D };

          var wAB = IsWelded(mesh, face.A, face.B);
          var wBC = IsWelded(mesh, face.B, face.C);
          var wCA = IsWelded(mesh, face.C, face.A);
          if (wAB && wBC && wCA || !wAB && !wBC && !wCA)
            Centre =
                (1.0 / 3.0) * mesh.Vertices.Point3dAt(face.A) +
                (1.0 / 3.0) * mesh.Vertices.Point3dAt(face.B) +
                (1.0 / 3.0) * mesh.Vertices.Point3dAt(face.C);
          else if (!wAB && wBC && wCA)
            Centre =
                0.5 * mesh.Vertices.Point3dAt(face.A) +
                0.5 * mesh.Vertices.Point3dAt(face.B);
          else if (wAB && !wBC && wCA)
            Centre =
                0.5 * mesh.Vertices.Point3dAt(face.B) +
                0.5 * mesh.Vertices.Point3dAt(face.C);
          else if (wAB && wBC && !wCA)
            Centre =
                0.5 * mesh.Vertices.Point3dAt(face.C) +
                0.5 * mesh.Vertices.Point3dAt(face.A);
          else if (wAB)
            Centre = mesh.Vertices.Point3dAt(face.C);
          else if (wBC)
            Centre = mesh.Vertices.Point3dAt(face.A);
          else if (wCA)
            Centre = mesh.Vertices.Point3dAt(face.B);
        }
        else
        {
          Face = -1;
          Centre = Point3d.Unset;
          Vertices = null;
        }
      }
    }
    /// <summary>
    /// A pair with no joining edge counts as welded. An edge counts as not welded when it is
    /// unwelded or has only one connected face.
    /// </summary>
    static bool IsWelded(Mesh mesh, int vertexA, int vertexB)
    {
      var edge = FindEdge(mesh, vertexA, vertexB);
      if (edge < 0)
        return true;
      if (mesh.TopologyEdges.IsEdgeUnwelded(edge))
        return false;
      if (mesh.TopologyEdges.GetConnectedFaces(edge).Length == 1)
        return false;
      return true;
    }
    /// <summary>
    /// A topology vertex is naked when any of its edges has exactly one connected face.
    /// </summary>
    static bool IsNaked(Mesh mesh, int topv)
    {
      var list = mesh.TopologyVertices.ConnectedEdges(topv);
      foreach (var edge in list)
        if (mesh.TopologyEdges.GetConnectedFaces(edge).Length == 1)
          return true;
      return false;
    }
  }
}
