/*
 * Produces Rhino meshes from document object IDs and from boxes, spheres, tubes, SubDs, surfaces
 * and polysurfaces. The ID overload searches the open Rhino documents and returns a copy of the
 * mesh it finds. The geometry overloads hand off to Rhino or extension meshing calls, using either
 * fixed face counts or the default analysis meshing parameters.
 */
using System;
using Grasshopper2.Framework;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Linguistic;
using Rhino.FileIO;
using Rhino.Geometry;
using Surface = Rhino.Geometry.Surface;
using DocumentObject = Rhino.DocObjects.RhinoObject;
using Rhino;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Shapes;

// ReSharper disable ArrangeTypeModifiers
// ReSharper disable UseObjectOrCollectionInitializer

namespace Grasshopper2.Types.ConversionMethods {
  public class MeshConversions : ConversionRepository {
    [Merit(Merit.Plausible)]
    [Explanation("Duplicates the referenced Rhino mesh object.")]
    public static void Convert(Guid from, out Mesh to) {
      // Documents are scanned in the order OpenDocuments returns them, and the first one holding
      // the ID decides the outcome. If that object is not a mesh, the method throws at once
      // without looking in later documents.
      foreach (var doc in RhinoDoc.OpenDocuments()) {
        var obj = doc.Objects.FindId(from);
        if (obj is not null) {
          to = obj.Geometry as Mesh;
          // Duplicating means later edits to the output do not alter the geometry stored in the
          // document.
          if (to is not null)
            to = to.DuplicateMesh();
          else
            throw new ConversionException(typeof(Guid), typeof(Mesh), "The object with the matching ID is not a mesh object.");
          return;
        }
      }
      throw new ConversionException(typeof(Guid), typeof(Mesh), "No object with a matching ID could be found in any of the open documents.");
    }

    [Merit(Merit.Fair)]
    [Explanation("Creates a box mesh with one facet per side.")]
    public static void Convert(Box from, out Mesh to)=> to = Mesh.CreateFromBox(from, 1, 1, 1);

    /// <summary>
    /// The two counts are the face counts handed to Mesh.CreateFromSphere, so every sphere gets the
    /// same fixed density regardless of its radius.
    /// </summary>
    [Merit(Merit.Fair)]
    [Explanation("Creates a low polygon approximation of the sphere.")]
    public static void Convert(Sphere from, out Mesh to)=> to = Mesh.CreateFromSphere(from, 32, 16);

    [Merit(Merit.Fair)]
    [Explanation("Creates a low polygon approximation of the tube.")]
    public static void Convert(Tube from, out Mesh to)=> to = from.ToMesh(32, 1, 1);

    [Merit(Merit.Fair)]
    [Explanation("Creates a mesh approximation of the SubD limit surface.")]
    public static void Convert(SubD from, out Mesh to)=> to = Mesh.CreateFromSubD(from);

    [Merit(Merit.Fair)]
    [Explanation("Creates a mesh approximation of a surface.")]
    public static void Convert(Surface from, out Mesh to)=> to = from.ToMeshSafe(MeshingParameters.DefaultAnalysisMesh);

    [Merit(Merit.Fair)]
    [Explanation("Creates a mesh approximation of a surface.")]
    public static void Convert(Brep from, out Mesh to) {
      var meshes = from.ToMeshSafe(MeshingParameters.DefaultAnalysisMesh);
      // When meshing yields null or no meshes, the output is null rather than an empty Mesh.
      // Otherwise the pieces are appended one after another into a single new mesh.
      if (meshes.IsNullOrEmpty()) {
        to = null;
        return;
      }

      to = new Mesh();
      foreach (var m in meshes)
        to.Append(m);
    }
  }
}
