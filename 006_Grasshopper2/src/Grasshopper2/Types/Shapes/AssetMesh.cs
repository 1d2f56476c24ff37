/*
 * Holds a compact low-poly mesh as a vertex array plus separate triangle and quad arrays, with
 * 16-bit counts and indices in its binary form. It is built by reworking a Rhino mesh, from raw
 * vertices and faces, or from a stream written by Write. Translate and Transform create new vertex
 * arrays but share the face arrays, which are never changed after construction. AppendToMesh
 * merges the data into a larger Rhino mesh in one colour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes
{
  public sealed class AssetMesh
  {
    #region fields and properties
    private readonly Point3f[] _v;
    private readonly MeshFace[] _t;
    private readonly MeshFace[] _q;
    #endregion

    #region construction and casting
    /// <summary>
    /// Works on a duplicate, so the caller's mesh is untouched. Unused vertices and degenerate
    /// faces are removed, and vertices within 0.001 are aligned. Nearly planar triangle pairs
    /// within π/90 (two degrees) become quads, and the 2π weld angle merges shared vertices
    /// whatever the crease.
    /// </summary>
    public AssetMesh(Mesh mesh)
    {
      mesh = mesh.DuplicateMesh();
      mesh.Vertices.CullUnused();
      mesh.Faces.CullDegenerateFaces();
      mesh.Vertices.Align(0.001);
      mesh.Faces.ConvertTrianglesToQuads(Math.PI / 90.0, 0.875);
      mesh.Weld(Math.PI * 2.0);

      int vertexCount = mesh.Vertices.Count;
      int triangleCount = mesh.Faces.TriangleCount;
      int quadrangleCount = mesh.Faces.QuadCount;
      // Counts must stay below short.MaxValue because Write stores counts and indices as Int16.
      if (vertexCount >= short.MaxValue)
        throw new ArgumentException("Mesh has too many vertices.");
      if (triangleCount >= short.MaxValue)
        throw new ArgumentException("Mesh has too many triangles.");
      if (quadrangleCount >= short.MaxValue)
        throw new ArgumentException("Mesh has too many quadrangles.");

      _v = mesh.Vertices.ToArrayUnsafe();
      _t = new MeshFace[triangleCount];
      _q = new MeshFace[quadrangleCount];
      int x = 0, y = 0;
      foreach (MeshFace face in mesh.Faces)
      {
        if (face.IsTriangle)
          _t[x++] = face;
        else if (face.IsQuad)
          _q[y++] = face;
      }
    }

    /// <summary>
    /// Faces are scanned twice, once to size the arrays and once to fill them. Faces that are
    /// neither triangles nor quads are dropped, and the vertex array is kept as given.
    /// </summary>
    public AssetMesh(Point3f[] vertices, MeshFace[] faces)
    {
      _v = vertices;

      int triangleCount = 0;
      int quadrangleCount = 0;
      for (int i = 0; i < faces.Length; i++)
      {
        if (faces[i].IsTriangle)
          triangleCount++;
        else if (faces[i].IsQuad)
          quadrangleCount++;
      }

      _t = new MeshFace[triangleCount];
      _q = new MeshFace[quadrangleCount];
      int x = 0, y = 0;
      for (int i = 0; i < faces.Length; i++)
      {
        MeshFace face = faces[i];
        if (face.IsTriangle)
          _t[x++] = face;
        else if (face.IsQuad)
          _q[y++] = face;
      }
    }

    private AssetMesh(Point3f[] v, MeshFace[] t, MeshFace[] q)
    {
      _v = v;
      _t = t;
      _q = q;
    }

    /// <summary>
    /// Expects an Int16 version of 1 and three Int16 counts. Then come each vertex as three floats,
    /// each triangle as three Int16 indices and each quad as four. A single quad with four vertices
    /// takes 2 + 6 + 48 + 8 = 64 bytes.
    /// </summary>
    public AssetMesh(BinaryReader reader)
    {
      short version = reader.ReadInt16();
      if (version == 1)
      {
        int vertexCount = reader.ReadInt16();
        int triangleCount = reader.ReadInt16();
        int quadrangleCount = reader.ReadInt16();

        _v = new Point3f[vertexCount];
        _t = new MeshFace[triangleCount];
        _q = new MeshFace[quadrangleCount];

        for (int i = 0; i < vertexCount; i++)
          _v[i] = new Point3f(
            reader.ReadSingle(),
            reader.ReadSingle(),
            reader.ReadSingle());
        for (int i = 0; i < triangleCount; i++)
          _t[i] = new MeshFace(
            reader.ReadInt16(),
            reader.ReadInt16(),
            reader.ReadInt16());
        for (int i = 0; i < quadrangleCount; i++)
          _q[i] = new MeshFace(
            reader.ReadInt16(),
            reader.ReadInt16(),
            reader.ReadInt16(),
            reader.ReadInt16());
      }
      else
        throw new Exception($"Unhandled version number for low-poly mesh data: {version}");
    }
    #endregion

    public void Write(BinaryWriter writer)
    {
      writer.Write((Int16)1);
      writer.Write((Int16)_v.Length);
      writer.Write((Int16)_t.Length);
      writer.Write((Int16)_q.Length);
      foreach (Point3f vertex in _v)
      {
        writer.Write(vertex.X);
        writer.Write(vertex.Y);
        writer.Write(vertex.Z);
      }
      foreach (MeshFace triangle in _t)
      {
        writer.Write((Int16)triangle.A);
        writer.Write((Int16)triangle.B);
        writer.Write((Int16)triangle.C);
      }
      foreach (MeshFace quadrangle in _q)
      {
        writer.Write((Int16)quadrangle.A);
        writer.Write((Int16)quadrangle.B);
        writer.Write((Int16)quadrangle.C);
        writer.Write((Int16)quadrangle.D);
      }
    }

    #region transformations
    public AssetMesh Translate(Vector3f motion) => new(_v.Convert(xyz => xyz + motion), _t, _q);
    public AssetMesh Transform(Transform matrix) => new(_v.Convert(xyz => { xyz.Transform(matrix); return xyz; }), _t, _q);
    #endregion

    #region properties
    public IEnumerable<Point3f> Vertices => _v;
    /// <summary>
    /// Recomputed on every read. With no vertices the result is BoundingBox.Empty, which is
    /// invalid.
    /// </summary>
    public BoundingBox BoundingBox
    {
      get
      {
        BoundingBox box = BoundingBox.Empty;
        foreach (Point3f vertex in _v)
          box.Union(new Point3d(vertex.X, vertex.Y, vertex.Z));
        return box;
      }
    }
    #endregion

    /// <summary>
    /// Indices are shifted by the target's current vertex count, so with 10 vertices already
    /// present, triangle (0,1,2) becomes (10,11,12). Triangles are added before quads, and one
    /// colour is appended per new vertex. For the colours to line up, the target's colour list must
    /// match its vertex count before the call.
    /// </summary>
    public void AppendToMesh(Mesh mesh, Color colour)
    {
      int tc = _t.Length;
      int qc = _q.Length;
      int vc = mesh.Vertices.Count;

      MeshFace[] tq = new MeshFace[tc + qc];
      for (int i = 0; i < tc; i++)
      {
        MeshFace face = _t[i];
        tq[i] = new MeshFace(vc + face.A, vc + face.B, vc + face.C);
      }
      for (int i = 0; i < qc; i++)
      {
        MeshFace face = _q[i];
        tq[tc + i] = new MeshFace(vc + face.A, vc + face.B, vc + face.C, vc + face.D);
      }

      mesh.Vertices.AddVertices(_v);
      mesh.Faces.AddFaces(tq);
      mesh.VertexColors.AppendColors(ArrayEx.Create(colour.ToGdi(), _v.Length));
    }
  }
}
