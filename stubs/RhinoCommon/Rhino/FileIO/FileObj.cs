// Stand-in for the host SDK: Rhino.FileIO.FileObj, the host's Wavefront OBJ writer and reader. This one writes the
// document's mesh objects (vertices, texture coordinates, normals, faces) with the options' axis
// mapping, precision, line ends, naming and triangulation. Other geometry would need the host's
// meshing and is skipped. Read makes meshes of an OBJ file's faces and point clouds of its points, with the
// vertex colours some writers put after a vertex (v x y z r g b, 0 to 1).
using System;
using System.Collections.Generic;
using System.Drawing;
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
    /// <summary>
    /// Options this stub never reads have no effect here, while the host's writer applies them.
    /// Among them are ExportMaterialDefinitions, ExportVcs, WrapLongLines,
    /// ExportGroupNameLayerNames and UseRenderMeshes.
    /// </summary>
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

    /// <summary>
    /// Reads the vertices, texture coordinates, normals and faces of an OBJ file into meshes: one per
    /// group or object when the options make them names, layers or groups, and a point cloud of each point
    /// element (p). Materials (.mtl) are not read.
    /// </summary>
    public static bool Read(string filename, RhinoDoc doc, FileObjReadOptions options)
    {
      // MorphTargetOnly and DisplayColorFromObjMaterial are never read here and change nothing,
      // while the host's importer acts on them.
      if (doc == null || options == null || !File.Exists(filename))
        return false;
      var v = new List<Point3d>();
      var vc = new List<Color?>();
      var vt = new List<Point2f>();
      var vn = new List<Vector3d>();
      var groups = new Dictionary<string, int>();
      Mesh mesh = null;
      var corners = new Dictionary<string, int>();
      var attributes = doc.CreateDefaultAttributes();
      int added = 0;
      double D(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
      int C(string s) => (int)Math.Round(Math.Max(0, Math.Min(1, D(s))) * 255);
      Point3d P(double x, double y, double z) => options.MapYtoZ ? new Point3d(x, -z, y) : new Point3d(x, y, z);
      void Flush()
      {
        if (mesh != null && mesh.Faces.Count > 0 && doc.Objects.Add(mesh, attributes) != Guid.Empty)
          added++;
        mesh = null;
        corners.Clear();
      }
      void Name(int use, string name)
      {
        Flush();
        attributes = doc.CreateDefaultAttributes();
        if (use == (int)FileObjReadOptions.UseObjGsAs.ObjectNames)
          attributes.Name = name;
        else if (use == (int)FileObjReadOptions.UseObjGsAs.Layers)
        {
          var layer = doc.Layers.FindName(name);
          attributes.LayerIndex = layer != null ? layer.Index : doc.Layers.Add(new Layer { Name = name });
        }
        else if (use == (int)FileObjReadOptions.UseObjGsAs.Groups)
        {
          if (!groups.TryGetValue(name, out int group))
            groups[name] = group = doc.Groups.Add(name);
          attributes.AddToGroup(group);
        }
      }
      int Index(string s, int count) { int i = int.Parse(s, CultureInfo.InvariantCulture); return i < 0 ? count + i : i - 1; }
      foreach (var raw in File.ReadLines(filename))
      {
        var w = raw.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0)
          continue;
        switch (w[0])
        {
          case "v":
            v.Add(P(D(w[1]), D(w[2]), D(w[3])));
            vc.Add(w.Length >= 7 ? Color.FromArgb(C(w[4]), C(w[5]), C(w[6])) : (Color?)null);
            break;
          case "vt": vt.Add(new Point2f((float)D(w[1]), w.Length > 2 ? (float)D(w[2]) : 0f)); break;
          case "vn": var n = P(D(w[1]), D(w[2]), D(w[3])); vn.Add(new Vector3d(n.X, n.Y, n.Z)); break;
          case "g":
          case "o":
            var use = w[0] == "g" ? (int)options.UseObjGroupsAs : (int)options.UseObjObjectsAs;
            var names = w.Skip(1);
            if (use != 0 && w.Length > 1)
              Name(use, string.Join(" ", options.ReverseGroupOrder ? names.Reverse() : names));
            break;
          case "f":
            mesh = mesh ?? new Mesh();
            var face = new List<int>();
            foreach (var corner in w.Skip(1))
            {
              if (!corners.TryGetValue(corner, out int index))
              {
                var parts = corner.Split('/');
                int vi = Index(parts[0], v.Count);
                index = corners[corner] = mesh.Vertices.Add(v[vi]);
                if (vc[vi] is Color color)
                  mesh.VertexColors.Add(color);
                if (parts.Length > 1 && parts[1].Length > 0 && !options.IgnoreTextures)
                  mesh.TextureCoordinates.Add(vt[Index(parts[1], vt.Count)]);
                if (parts.Length > 2 && parts[2].Length > 0)
                  mesh.Normals.Add(vn[Index(parts[2], vn.Count)]);
              }
              face.Add(index);
            }
            // Polygons of more than four corners are fanned into triangles.
            if (face.Count == 4)
              mesh.Faces.AddFace(face[0], face[1], face[2], face[3]);
            else
              for (int i = 2; i < face.Count; i++)
                mesh.Faces.AddFace(face[0], face[i - 1], face[i]);
            break;
          case "p":
            var cloud = new PointCloud();
            foreach (var corner in w.Skip(1))
            {
              int vi = Index(corner.Split('/')[0], v.Count);
              if (vc[vi] is Color color)
                cloud.Add(v[vi], color);
              else
                cloud.Add(v[vi]);
            }
            if (cloud.Count > 0 && doc.Objects.Add(cloud, attributes) != Guid.Empty)
              added++;
            break;
        }
      }
      Flush();
      return added > 0;
    }
  }
}
