/*
 * Extension helpers for Rhino meshes, in three groups. Face measurements (area, edge lengths) are
 * computed from a closed boundary polyline built from the face's corners. The shading methods
 * rewrite vertex colours: `ShadeFlat` assigns a colour to every vertex. The other three throw
 * unless there is one colour per vertex, then adjust each colour using the angle between its
 * normal and a light direction. The rest are adjacency and topology queries plus private
 * `EdgeData`/`FaceData` structs. These structs classify topology vertices as welded, unwelded or
 * naked and use that to choose a representative point for an edge or a triangle.
 */
using System;

using Eto.Drawing;
using Grasshopper.Extensions;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;

// ReSharper disable CompareOfFloatsByEqualityOperator
namespace Grasshopper.Extensions
{
  public static class MeshExtensionMethods
  {
    public static double Area(this MeshFace face, Mesh mesh)
    {
      return face.Area(mesh, out _);
    }
    /// <summary>
    /// Returns the boundary as well, so callers that need both avoid building it twice.
    /// </summary>
    public static double Area(this MeshFace face, Mesh mesh, out Polyline boundary)
    {
      boundary = face.Boundary(mesh);

      double area = 0;
      // Triangle ABC is added for both triangles and quads; the second triangle ACD covers the
      // rest of a quad by splitting it on diagonal AC.
      if (face.IsTriangle || face.IsQuad)
      {
        // Boundary index 3 exists only for quads; for a triangle it is the closing copy of A,
        // which is never read.
        var triangle = new Triangle3d(boundary[0], boundary[1], boundary[2]);
        area += triangle.Area;
      }
      if (face.IsQuad)
      {
        var triangle = new Triangle3d(boundary[0], boundary[2], boundary[3]);
        area += triangle.Area;
      }

      return area;
    }
    /// <summary>
    /// The boundary repeats its first corner at the end, so `Count - 1` segments are the face's 3
    /// or 4 edges.
    /// </summary>
    public static (double min, double max) EdgeRange(this MeshFace face, Mesh mesh)
    {
      double min = double.PositiveInfinity;
      double max = double.NegativeInfinity;

      var curve = face.Boundary(mesh);
      for (int i = 0; i < curve.Count - 1; i++)
      {
        double d = curve[i].DistanceTo(curve[i + 1]);
        min = Math.Min(min, d);
        max = Math.Max(max, d);
      }

      return (min, max);
    }
    /// <summary>
    /// The polyline is closed by repeating corner A, giving 4 points for a triangle and 5 for a
    /// quad.
    /// </summary>
    public static Polyline Boundary(this MeshFace face, Mesh mesh)
    {
      var a = mesh.Vertices.Point3dAt(face.A);
      var b = mesh.Vertices.Point3dAt(face.B);
      var c = mesh.Vertices.Point3dAt(face.C);

      if (face.IsQuad)
      {
        var d = mesh.Vertices.Point3dAt(face.D);
        return new Polyline(new Point3d[] { a, b, c, d, a });
      }

      return new Polyline(new Point3d[] { a, b, c, a });
    }

    #region Shading
    /// <summary>
    /// Requires at least one palette colour, since `palette[0]` is read unconditionally. Unwelding
    /// with zero angle tolerance lets faces at an angle stop sharing vertices, so each can take its
    /// own colour.
    /// </summary>
    public static void ShadeFlat(this Mesh mesh, params Color[] palette)
    {
      if (mesh.FaceNormals.Count != mesh.Faces.Count)
        mesh.FaceNormals.ComputeFaceNormals();

      mesh.Unweld(0, true);

      // Every vertex first gets the first colour. With a one-colour palette that is the final
      // result.
      mesh.VertexColors.CreateMonotoneMesh(palette[0].ToGdi());
      if (palette.Length == 1)
        return;

      // Seeding with the face count makes the colour choice repeat for any mesh with the same
      // number of faces.
      var random = new Random(mesh.Faces.Count);

      for (int i = 0; i < mesh.Faces.Count; i++)
      {
        var col = palette[random.Next(palette.Length)].ToGdi();
        // Triangles in RhinoCommon store C again as D, so writing D for them repeats the write to
        // C.
        mesh.VertexColors[mesh.Faces[i].A] = col;
        mesh.VertexColors[mesh.Faces[i].B] = col;
        mesh.VertexColors[mesh.Faces[i].C] = col;
        mesh.VertexColors[mesh.Faces[i].D] = col;
      }
    }
    public static void ShadeGooch(this Mesh mesh, Vector3f light)
    {
      mesh.ShadeGooch(light, OpenColor.Yellow7, OpenColor.Blue7);
    }
    public static void ShadeGooch(this Mesh mesh, Vector3f light, Color warm, Color cold)
    {
      // `light` is a value-type copy, so unitizing it does not change the caller's vector.
      light.Unitize();

      if (mesh.VertexColors.Count != mesh.Vertices.Count)
        throw new ArgumentException("Mesh must have valid vertex colours.");

      if (mesh.Normals.Count != mesh.Vertices.Count)
        mesh.Normals.ComputeNormals();

      for (int i = 0; i < mesh.Vertices.Count; i++)
      {
        var n = mesh.Normals[i];
        var c = mesh.VertexColors[i].ToEto();

        float dot = (float)(n * light);
        // The cosine in -1..1 is mapped to 0..1. With dot 1, red and green become 0.8·c + 0.4 and
        // blue 0.8·c. With dot -1, red and green become 0.8·c and blue 0.8·c + 0.4.
        float interp = 0.5f * (1 + dot);
        float r = 0.2f * c.R + interp * 0.4f + 0.6f * c.R;
        float g = 0.2f * c.G + interp * 0.4f + 0.6f * c.G;
        float b = (1 - interp) * 0.4f + 0.2f * c.B + 0.6f * c.B;

        mesh.VertexColors[i] = new Color(r, g, b, 1).ToGdi();
      }
    }

    public static void Shade360(this Mesh mesh, Vector3f light, float lit = 0.3f, float shade = 0.3f)
    {
      light.Unitize();

      if (mesh.VertexColors.Count != mesh.Vertices.Count)
        throw new ArgumentException("Mesh must have valid vertex colours.");

      if (mesh.Normals.Count != mesh.Vertices.Count)
        mesh.Normals.ComputeNormals();

      for (int i = 0; i < mesh.Vertices.Count; i++)
      {
        var n = mesh.Normals[i];
        var c = mesh.VertexColors[i].ToEto();

        // The vertex normal dotted with the unit light direction gives a cosine-like weight.
        // Positive values lighten the colour toward white, and zero or negative values darken it.
        float dot = (float)(n * light);

        if (dot > 0)
        {
          // With dot 1 and `lit` 0.3, a channel of 0.5 becomes 0.5 + 0.3·0.5 = 0.65.
          float interp = dot * lit;
          mesh.VertexColors[i] = new Color(
              c.R + interp * (1 - c.R),
              c.G + interp * (1 - c.G),
              c.B + interp * (1 - c.B), 1).ToGdi();
        }
        else
        {
          // With dot -1 and `shade` 0.3 the factor is 0.7, so 0.5 becomes 0.35. At dot 0 the
          // factor is 1 and the colour is unchanged.
          float interp = 1 - (-dot * shade);
          mesh.VertexColors[i] = new Color(c.R * interp, c.G * interp, c.B * interp, 1).ToGdi();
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

      for (int i = 0; i < mesh.Vertices.Count; i++)
      {
        var n = mesh.Normals[i];
        var cc = mesh.VertexColors[i];

        float dot = (float)(n * light);

        // The amount blends from `shade` at dot 0 to `lit` at dot 1. With the defaults, dot 1
        // gives +0.3 (lighter), dot 0.5 gives 0 (unchanged) and dot 0.25 gives -0.15 (darker).
        if (dot > 0)
        {
          // Facing the camera
          float amount = (1 - dot) * shade + dot * lit;
          mesh.VertexColors[i] = Affect(cc, amount);
        }
        else
        {
          // Facing away from the camera
          mesh.VertexColors[i] = Affect(cc, shade);
        }
      }
    }
    /// <summary>
    /// Negative amounts scale RGB toward black and positive amounts blend it toward white. Values
    /// at or beyond ±1 return pure black or white, and alpha is always kept.
    /// </summary>
    private static System.Drawing.Color Affect(System.Drawing.Color colour, float amount)
    {
      if (amount == 0)
        return colour;

      if (amount < 0)
      {
        if (amount <= -1)
          return System.Drawing.Color.FromArgb(colour.A, 0, 0, 0);

        // For -0.3 the scale is 0.7, so a channel of 200 becomes 140.
        float scale = 1f + amount;

        var rr = (byte)(scale * colour.R);
        var gg = (byte)(scale * colour.G);
        var bb = (byte)(scale * colour.B);
        return System.Drawing.Color.FromArgb(colour.A, rr, gg, bb);
      }
      else
      {
        if (amount >= 1)
          return System.Drawing.Color.FromArgb(colour.A, 255, 255, 255);

        float scale = 1f - amount;

        // For 0.3, a channel of 100 gives 0.7·100 + 76.5 = 146.5, which the cast truncates to 146.
        var rr = (byte)((scale * colour.R) + amount * 255f);
        var gg = (byte)((scale * colour.G) + amount * 255f);
        var bb = (byte)((scale * colour.B) + amount * 255f);
        return System.Drawing.Color.FromArgb(colour.A, rr, gg, bb);
      }
    }
    #endregion;

    /// <summary>
    /// Tests whether the face uses the point as one of its corners.
    /// </summary>
    public static bool Touches(this MeshFace face, int vertex)
    {
      // Triangles store C again in D, so the D test cannot match a vertex that is not already a
      // corner.
      return (face.A == vertex ||
          face.B == vertex ||
          face.C == vertex ||
          face.D == vertex);
    }
    /// <summary>
    /// Tests whether the face uses the point as one of its corners and returns
    /// the neighbouring vertices in the face.
    /// If the face does not touch the vertex at all, then <paramref name="before"/> and
    /// <paramref name="after"/> are left unset (set to -1).
    /// If the vertex falls outside of the face's sides up, then -1 is assign to the relevant
    /// 'before' or 'after' variable.
    /// </summary>
    /// <param name="face">PolyFace to test.</param>
    /// <param name="vertex">Index of vertex to find.</param>
    /// <param name="before">Corner appearing just before vertex when iterating in counter-clockwise direction.</param>
    /// <param name="after">Corner appearing just after vertex when iterating in counter-clockwise direction.</param>
    public static bool FindNeighbours(this MeshFace face, int vertex, out int before, out int after)
    {
      // For a triangle, D holds C, so `before` for corner A correctly becomes C.
      if (face.A == vertex)
      {
        after = face.B;
        before = face.D;
        return true;
      }
      if (face.B == vertex)
      {
        before = face.A;
        after = face.C;
        return true;
      }
      // A triangle's D equals C, so this branch catches that corner first and wraps `after` back
      // to A.
      if (face.C == vertex)
      {
        before = face.B;
        after = (face.IsTriangle ? face.A : face.D);
        return true;
      }
      if (face.IsQuad && face.D == vertex) //< this check required for quad meshface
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
    /// Maps both mesh vertex indices to topology vertices and asks for the edge between them. A
    /// negative result means the two are not joined by an edge.
    /// </summary>
    public static int FindEdge(this Mesh mesh, int vertexA, int vertexB)
    {
      int topv0 = mesh.TopologyVertices.TopologyVertexIndex(vertexA);
      int topv1 = mesh.TopologyVertices.TopologyVertexIndex(vertexB);
      return mesh.TopologyEdges.GetEdgeIndex(topv0, topv1);
    }

    /// <summary>
    /// The edge touches the vertex when any face adjacent to it uses the vertex as a corner.
    /// </summary>
    public static bool EdgeTouchesVertex(this Mesh mesh, int edgeIndex, int vertexIndex)
    {
      var topf = mesh.TopologyEdges.GetConnectedFaces(edgeIndex);
      for (int i = 0; i < topf.Length; i++)
      {
        var face = mesh.Faces[topf[i]];
        if (face.Touches(vertexIndex))
          return true;
      }

      return false;
    }

    /// <summary>
    /// Kinds of topology vertex: `Welded` is one mesh vertex on no naked edge, `Unwelded` is
    /// several coincident mesh vertices, and `Naked` is one mesh vertex on a naked edge.
    /// </summary>
    private enum TopoType
    {
      Welded,
      Unwelded,
      Naked
    }

    internal static int CollapseEdgesAndFaces(this Mesh mesh, int[] edges, int[] faces, bool cleanUp)
    {
      int @new = 0;

      foreach (int ei in edges)
      {
        var line = mesh.TopologyEdges.EdgeLine(ei);
        if (line.Length < 1e-32)
          continue;

        var polys = mesh.TopologyEdges.GetConnectedFaces(ei);

        var vertices = mesh.TopologyEdges.GetTopologyVertices(ei);
        var vertices1 = mesh.TopologyVertices.MeshVertexIndices(vertices.I);
        var vertices2 = mesh.TopologyVertices.MeshVertexIndices(vertices.J);
      }

      return @new;
    }

    /// <summary>
    /// A missing edge counts as welded. An unwelded edge or an edge with only one adjacent face
    /// counts as not welded.
    /// </summary>
    private static bool IsWelded(Mesh mesh, int vertexA, int vertexB)
    {
      int topolIndex = mesh.FindEdge(vertexA, vertexB);
      if (topolIndex < 0)
        return true;

      if (mesh.TopologyEdges.IsEdgeUnwelded(topolIndex))
        return false;

      if (mesh.TopologyEdges.GetConnectedFaces(topolIndex).Length == 1)
        return false; //< naked edge

      return true;
    }
    /// <summary>
    /// A topology vertex is naked when any of its edges borders only one face.
    /// </summary>
    private static bool IsNaked(Mesh mesh, int topv)
    {
      var edges = mesh.TopologyVertices.ConnectedEdges(topv);
      for (int i = 0; i < edges.Length; i++)
      {
        int ei = edges[i];
        if (mesh.TopologyEdges.GetConnectedFaces(ei).Length == 1)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Records an edge's end vertices, their topology kinds and a chosen point on the edge.
    /// </summary>
    private struct EdgeData
    {
      public readonly int Edge;
      public readonly Point3d Locus;
      public readonly TopoType Ta;
      public readonly TopoType Tb;
      public readonly int[] Va;
      public readonly int[] Vb;

      public EdgeData(Mesh mesh, int ei)
      {
        Edge = ei;

        var line = mesh.TopologyEdges.EdgeLine(ei);
        // Edges shorter than 1e-32 are marked with `Edge` -1. Every readonly field must still be
        // assigned before the early return.
        if (line.Length < 1e-32)
        {
          Edge = -1;
          Locus = Point3d.Unset;
          Ta = Tb = TopoType.Welded;
          Va = Vb = null;
          return;
        }

        // Locate vertices comprising the ends of this edge
        var vertices = mesh.TopologyEdges.GetTopologyVertices(ei);
        Va = mesh.TopologyVertices.MeshVertexIndices(vertices.I);
        Vb = mesh.TopologyVertices.MeshVertexIndices(vertices.J);

        Ta = TopoType.Welded;
        Tb = TopoType.Welded;

        // Evaluate types of vertices in topology
        if (Va.Length > 1)
          Ta = TopoType.Unwelded;
        else if (IsNaked(mesh, vertices.I))
          Ta = TopoType.Naked;

        if (Vb.Length > 1)
          Tb = TopoType.Unwelded;
        else if (IsNaked(mesh, vertices.J))
          Tb = TopoType.Naked;

        // Subdivide
        if (Ta == Tb)
          Locus = line.PointAt(0.5);
        else
          switch (Ta)
          {
            case TopoType.Welded:
              Locus = mesh.Vertices.Point3dAt(Vb[0]);
              break;

            case TopoType.Unwelded:
              switch (Tb)
              {
                case TopoType.Welded:
                  Locus = mesh.Vertices.Point3dAt(Va[0]);
                  break;

                case TopoType.Naked:
                  Locus = mesh.Vertices.Point3dAt(Va[0]);
                  break;

                default:
                  Locus = line.PointAt(0.5);
                  break;
              }
              break;

            case TopoType.Naked:
              switch (Tb)
              {
                case TopoType.Welded:
                  Locus = mesh.Vertices.Point3dAt(Va[0]);
                  break;

                case TopoType.Unwelded:
                  Locus = mesh.Vertices.Point3dAt(Vb[0]);
                  break;

                default:
                  Locus = line.PointAt(0.5);
                  break;
              }
              break;

            default:
              Locus = line.PointAt(0.5);
              break;
          }
      }
    }
    /// <summary>
    /// Records a face's corners and a representative point chosen from which of its edges are
    /// welded. A face that is neither a triangle nor a quad gets `Face` -1.
    /// </summary>
    private struct FaceData
    {
      public readonly int Face;
      public readonly Point3d Centre;
      public readonly int[] Vertices;

      public FaceData(Mesh mesh, int fi)
      {
        Face = fi;
        // Starting from `Unset` satisfies the struct's definite-assignment rule. The compiler
        // cannot prove that the if-chains below cover every case.
        Centre = Point3d.Unset;

        var face = mesh.Faces[fi];
        if (face.IsTriangle)
        {
          Vertices = new int[] { face.A, face.B, face.C };

          // Check if edge AB is welded
          bool ab = IsWelded(mesh, face.A, face.B);

          // Check if edge BC is welded
          bool bc = IsWelded(mesh, face.B, face.C);

          // Check if edge CA is welded
          bool ca = IsWelded(mesh, face.C, face.A);

          // No welds or all welds, just return a good ol' centroid
          if (ab && bc && ca || !ab && !bc && !ca)
          {
            Centre = (1.0 / 3.0) * mesh.Vertices.Point3dAt(face.A)
                   + (1.0 / 3.0) * mesh.Vertices.Point3dAt(face.B)
                   + (1.0 / 3.0) * mesh.Vertices.Point3dAt(face.C);
          }
          // EdgeC is welded. Return centre of edge
          else
          if (!ab && bc && ca)
          {
            Centre = 0.5 * mesh.Vertices.Point3dAt(face.A)
                   + 0.5 * mesh.Vertices.Point3dAt(face.B);
          }
          // EdgeA is welded. Return centre of edge
          else
          if (ab && !bc && ca)
          {
            Centre = 0.5 * mesh.Vertices.Point3dAt(face.B)
                   + 0.5 * mesh.Vertices.Point3dAt(face.C);
          }
          // EdgeB is welded. Return centre of edge
          else
          if (ab && bc && !ca)
          {
            Centre = 0.5 * mesh.Vertices.Point3dAt(face.C)
                   + 0.5 * mesh.Vertices.Point3dAt(face.A);
          }
          // EdgesB & C are welded, VertexA is not
          else
          if (ab)
          {
            Centre = mesh.Vertices.Point3dAt(face.C);
          }
          // EdgesC & A are welded, VertexB is not
          else
          if (bc)
          {
            Centre = mesh.Vertices.Point3dAt(face.A);
          }
          // EdgesA & B are welded, VertexC is not
          else
          if (ca)
          {
            Centre = mesh.Vertices.Point3dAt(face.B);
          }
        }
        // Quad face
        else
        if (face.IsQuad)
        {
          Vertices = new int[] { face.A, face.B, face.C, face.D };

          // Check if edge AB is welded
          bool ab = IsWelded(mesh, face.A, face.B);

          // Check if edge BC is welded
          bool bc = IsWelded(mesh, face.B, face.C);

          // Check if edge CA is welded
          bool ca = IsWelded(mesh, face.C, face.A);

          // No welds or all welds, just return a good ol' centroid
          if (ab && bc && ca || !ab && !bc && !ca)
          {
            Centre = (1.0 / 3.0) * mesh.Vertices.Point3dAt(face.A)
                   + (1.0 / 3.0) * mesh.Vertices.Point3dAt(face.B)
                   + (1.0 / 3.0) * mesh.Vertices.Point3dAt(face.C);
          }
          else
          if (!ab && bc && ca)
          {
            Centre = 0.5 * mesh.Vertices.Point3dAt(face.A)
                   + 0.5 * mesh.Vertices.Point3dAt(face.B);
          }
          else
          if (ab && !bc && ca)
          {
            Centre = 0.5 * mesh.Vertices.Point3dAt(face.B)
                   + 0.5 * mesh.Vertices.Point3dAt(face.C);
          }
          else
          if (ab && bc && !ca)
          {
            Centre = 0.5 * mesh.Vertices.Point3dAt(face.C)
                   + 0.5 * mesh.Vertices.Point3dAt(face.A);
          }
          else
          if (ab)
          {
            Centre = mesh.Vertices.Point3dAt(face.C);
          }
          else
          if (bc)
          {
            Centre = mesh.Vertices.Point3dAt(face.A);
          }
          else
          if (ca)
          {
            Centre = mesh.Vertices.Point3dAt(face.B);
          }
        }
        else
        {
          Face = -1;
          Centre = Point3d.Unset;
          Vertices = null;
        }
      }
    }
  }
}
