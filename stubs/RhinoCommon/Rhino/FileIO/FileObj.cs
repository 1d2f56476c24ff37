// Stand-in for the host SDK: Rhino.FileIO.FileObj, the host's Wavefront OBJ writer. This one writes the
// document's mesh objects (vertices, texture coordinates, normals, faces) with the options' axis
// mapping, precision, line ends, naming and triangulation. Other geometry would need the host's
// meshing and is skipped.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Rhino.FileIO
{
  public static class FileObj
  {
    public static WriteFileResult Write(string filename, RhinoDoc doc, FileObjWriteOptions options)
    {
      if (doc == null || options == null || string.IsNullOrEmpty(filename))
        return WriteFileResult.Failure;
      var settings = new ObjectEnumeratorSettings { ObjectTypeFilter = ObjectType.Mesh, SelectedObjectsFilter = options.WriteOptions?.WriteSelectedObjectsOnly == true };
      string eol = options.EolType == FileObjWriteOptions.AsciiEol.Lf ? "\n" : options.EolType == FileObjWriteOptions.AsciiEol.Cr ? "\r" : "\r\n";
      string format = "G" + Math.Max(1, Math.Min(17, options.SignificantDigits));
      string N(double d) => d.ToString(format, CultureInfo.InvariantCulture);
      var text = new StringBuilder();
      text.Append("# Wavefront OBJ").Append(eol);
      int vertex_base = 1;
      foreach (var obj in doc.Objects.FindByFilter(settings))
      {
        if (!(obj.Geometry is Mesh mesh) || mesh.Vertices.Count == 0)
          continue;
        if (!options.ExportOpenMeshes && !mesh.IsClosed)
          continue;
        string name = string.IsNullOrEmpty(obj.Attributes.Name) ? obj.Id.ToString() : obj.Attributes.Name;
        if (options.UnderbarMaterialNames)
          name = name.Replace(' ', '_');
        if (options.ExportObjectNames == FileObjWriteOptions.ObjObjectNames.ObjectAsGroup)
          text.Append("g ").Append(name).Append(eol);
        else if (options.ExportObjectNames == FileObjWriteOptions.ObjObjectNames.ObjectAsObject)
          text.Append("o ").Append(name).Append(eol);
        int count = mesh.Vertices.Count;
        for (int i = 0; i < count; i++)
        {
          var p = mesh.Vertices[i];
          text.Append("v ").Append(N(p.X)).Append(' ');
          text.Append(options.MapZtoY ? N(p.Z) + " " + N(-p.Y) : N(p.Y) + " " + N(p.Z)).Append(eol);
        }
        bool tcs = options.ExportTcs && mesh.TextureCoordinates.Count == count;
        if (tcs)
          for (int i = 0; i < count; i++)
            text.Append("vt ").Append(N(mesh.TextureCoordinates[i].X)).Append(' ').Append(N(mesh.TextureCoordinates[i].Y)).Append(eol);
        bool normals = options.ExportNormals && mesh.Normals.Count == count;
        if (normals)
          for (int i = 0; i < count; i++)
          {
            var n = mesh.Normals[i];
            text.Append("vn ").Append(N(n.X)).Append(' ');
            text.Append(options.MapZtoY ? N(n.Z) + " " + N(-n.Y) : N(n.Y) + " " + N(n.Z)).Append(eol);
          }
        string V(int i)
        {
          string index = (vertex_base + i).ToString(CultureInfo.InvariantCulture);
          if (tcs && normals) return index + "/" + index + "/" + index;
          if (tcs) return index + "/" + index;
          if (normals) return index + "//" + index;
          return index;
        }
        foreach (var f in mesh.Faces)
        {
          if (f.IsQuad && options.ExportAsTriangles)
          {
            text.Append("f ").Append(V(f.A)).Append(' ').Append(V(f.B)).Append(' ').Append(V(f.C)).Append(eol);
            text.Append("f ").Append(V(f.A)).Append(' ').Append(V(f.C)).Append(' ').Append(V(f.D)).Append(eol);
          }
          else if (f.IsQuad)
            text.Append("f ").Append(V(f.A)).Append(' ').Append(V(f.B)).Append(' ').Append(V(f.C)).Append(' ').Append(V(f.D)).Append(eol);
          else
            text.Append("f ").Append(V(f.A)).Append(' ').Append(V(f.B)).Append(' ').Append(V(f.C)).Append(eol);
        }
        vertex_base += count;
      }
      try
      {
        File.WriteAllText(filename, text.ToString());
        return WriteFileResult.Success;
      }
      catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
      {
        RhinoApp.WriteLine(e.Message);
        return WriteFileResult.Failure;
      }
    }
  }
}
