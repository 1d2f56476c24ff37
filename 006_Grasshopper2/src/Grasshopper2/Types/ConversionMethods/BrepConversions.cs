/*
 * Turns Rhino document references, spheres, tubes, boxes, surfaces and SubDs into Breps. The Guid
 * overload searches the open Rhino documents for an object with that ID and copies or converts its
 * geometry. Every other overload hands the work to the source type's own ToBrep. A failure throws
 * either a ConversionException directly or the exception that CustomError builds.
 */
using System;
using Grasshopper2.Types.Conversion;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.ConversionMethods {

  public class BrepConversions
  : ConversionRepository {

    // From References...

    /// <summary>Duplicates the referenced Rhino surface, polysurface, or extrusion object.</summary>
    [Merit(Merit.Plausible)]
    [Explanation("Duplicates the referenced Rhino surface, polysurface, or extrusion object.")]
    public static void Convert(Guid from, out Brep to) {
      // Documents are searched in order, and the first document holding the ID decides the
      // outcome, even if a later document holds a usable Brep under the same ID.
      foreach (var doc in RhinoDoc.OpenDocuments()) {
        var rhino = doc.Objects.FindId(from);
        if (rhino != null) {
          if (rhino.Geometry is Brep brep) {
            // Duplicated so the returned Brep is a separate copy from the geometry owned by the
            // document object.
            to = brep.DuplicateBrep();
            return;

          } else if (rhino.Geometry is Extrusion ext) {
            to = ext.ToBrep();
            return;

          } else if (rhino.Geometry is Surface sur) {
            to = sur.ToBrep();
            return;
          }

          // Reached when the ID matches an object whose geometry is not a Brep, Extrusion or
          // Surface; the remaining documents are not searched.
          throw new ConversionException(typeof(Guid), typeof(Brep),
                                        $"The object with the matching ID is not " +
                                        $"a surface, polysurface, or extrusion object.");
        }
      }

      // Reached only when no open document contains the ID, including when no documents are open
      // at all.
      throw new ConversionException(typeof(Guid), typeof(Brep),
                                    $"No object with a matching ID could be found " +
                                    $"in any of the open documents.");
    }


    // From geometry...

    /// <summary>Converts the sphere into a surface.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Converts the sphere into a surface.")]
    public static void Convert(Sphere from, out Brep to)
      => to = from.ToBrep();

    /// <summary>Converts the tube into a surface.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Converts the tube into a surface.")]
    public static void Convert(Shapes.Tube from, out Brep to)
      => to = from.ToBrep();

    /// <summary>Converts the box into a polysurface with six untrimmed faces.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Converts the box into a polysurface with six untrimmed faces.")]
    public static void Convert(Box from, out Brep to)
      => to = from.ToBrep();

    /// <summary>Converts the surface into a single untrimmed face.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Converts the surface into a single untrimmed face.")]
    public static void Convert(Surface from, out Brep to)
      => to = from.ToBrep();


    // From SubDs...

    /// <summary>Converts SubDs of up to 10k faces into polysurfaces.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Converts SubDs of up to 10k faces into polysurfaces.")]
    public static void Convert(SubD from, out Brep to) {
      // The limit is strict: a SubD with exactly 10,000 faces converts, while one with 10,001
      // faces throws.
      if (from.Faces.Count > 10_000)
        throw CustomError(typeof(SubD), typeof(Brep),
                          $"SubDs with more than 10 thousand faces cannot be converted to polysurfaces.");

      to = from.ToBrep();
    }
  }
}
