/*
 * Reads and writes a compact binary mesh layout: a version string, vertex and face counts as
 * 16-bit unsigned values, three single-precision floats per vertex, then four 16-bit indices per
 * face. FromName loads this layout from a resource embedded in the assembly that contains
 * MiniMesh, adding the extension if it is missing, and returns null when the resource is not found
 * or any step throws, logging the exception. WriteToFile emits the same layout from a Rhino mesh,
 * so the two must change together. ToMesh rebuilds a Rhino mesh from the stored arrays, and ToSubD
 * converts that mesh.
 */
using System;
using System.IO;
using System.Reflection;

using Rhino.Geometry;
using Rhino.Collections;

using Grasshopper2.Diagnostics;

namespace Grasshopper2.Types.Shapes;

/// <summary>
/// File format for storing a small number of faces, vertices.
/// No normals, uv coordinates, or other information.
/// Uses 16 bit vertex indices (maximum of 65536 vertices / faces).
/// </summary>
public sealed class MiniMesh
{
  const string Tag1 = "MiniMesh1";

  public static MiniMesh FromName(string name)
  {
    try
    {
      if (!name.EndsWith(".minimesh", StringComparison.InvariantCultureIgnoreCase))
        name = name + ".minimesh";

      var assembly = Assembly.GetAssembly(typeof(MiniMesh));

      var uri = Folders.TryFindResourceUri(assembly, name);
      if (uri == null)
        return null;

      using (var stream = assembly.GetManifestResourceStream(uri))
      using (var br = new BinaryReader(stream))
      {
        // A version string that differs throws here, and the catch below turns that into a logged
        // null return.
        if (br.ReadString() != Tag1)
          throw new BadImageFormatException("Minimesh file doesn't start with a recognised 'MiniMesh' version code.");

        var nvert = br.ReadUInt16();
        var nface = br.ReadUInt16();

        var vertices = new Point3f[nvert];
        var faces = new MeshFace[nface];

        for (int i = 0; i < nvert; ++i)
        {
          vertices[i] = new Point3f(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
        }

        for (int i = 0; i < nface; ++i)
        {
          // Four indices are read for every face, matching the four written per face in
          // WriteToFile.
          faces[i] = new MeshFace(br.ReadUInt16(), br.ReadUInt16(), br.ReadUInt16(), br.ReadUInt16());
        }

        return new MiniMesh(vertices, faces);
      }
    }
    catch (Exception ex)
    {
      Logger.Add(ex, nameof(MiniMesh) + "." + nameof(FromName) + "()");
      return null;
    }
  }



  readonly Point3f[] _v;
  readonly MeshFace[] _f;

  public static void WriteToFile(Mesh mesh, string filename)
  {
    using (var fs = File.Create(filename))
    using (var bw = new BinaryWriter(fs))
    {
      // Written with a length prefix, which is what BinaryReader.ReadString in FromName expects.
      bw.Write(Tag1);

      bw.Write((ushort)mesh.Vertices.Count);
      bw.Write((ushort)mesh.Faces.Count);

      for (int i = 0; i < mesh.Vertices.Count; ++i)
      {
        var p = mesh.Vertices[i];
        bw.Write((float)p.X);
        bw.Write((float)p.Y);
        bw.Write((float)p.Z);
      }

      for (int i = 0; i < mesh.Faces.Count; ++i)
      {
        var f = mesh.Faces[i];

        bw.Write((ushort)f.A);
        bw.Write((ushort)f.B);
        bw.Write((ushort)f.C);
        bw.Write((ushort)f.D);
      }
    }
  }

  public MiniMesh(Point3f[] vertices, MeshFace[] faces)
  {
    // The arrays are kept by reference, so later changes to them show up in ToMesh.
    _v = vertices;
    _f = faces;
  }

  public Mesh ToMesh()
  {
    var mesh = new Mesh();

    mesh.Vertices.AddVertices(_v);
    mesh.Faces.AddFaces(_f);

    // The format stores no normals, so they are recomputed on every conversion.
    mesh.Normals.ComputeNormals();
    mesh.FaceNormals.ComputeFaceNormals();

    return mesh;
  }
  public SubD ToSubD()
  {
    return SubD.CreateFromMesh(ToMesh());
  }
}
