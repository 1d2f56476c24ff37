/*
 * Creates surfaces from planes and from Rhino document references, and copies referenced geometry
 * so the results are independent of the document.
 */
using System;
using Grasshopper2.Types.Conversion;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper2.Types.ConversionMethods
{
  public class SurfaceConversions : ConversionRepository
  {
    [Merit(Merit.Strange), Explanation("Creates a unit sized square surface on the plane.")]
    public static void Convert(Plane from, out Surface to)
    {
      // Both domains span -0.5 to 0.5, so the 1 by 1 square is centred on the plane origin and
      // aligned with the plane's axes.
      to = new PlaneSurface(from, new Interval(-0.5, 0.5), new Interval(-0.5, 0.5));
    }

    [Merit(Merit.Plausible), Explanation("Duplicates the referenced Rhino surface object.")]
    public static void Convert(Guid from, out Surface to)
    {
      var documents = RhinoDoc.OpenDocuments();
      foreach (var document in documents)
      {
        // The first document holding the ID decides the result; a wrong object type there throws
        // without the other documents being searched.
        var srf = document.Objects.FindId(from);
        if (srf != null)
        {
          if (srf.Geometry is Surface s)
          {
            to = s.Duplicate() as Surface;
            return;
          }
          // Breps are accepted only when IsSurface is true, meaning a single untrimmed face, and
          // then that first surface is copied.
          if (srf.Geometry is Brep b && b.IsSurface)
          {
            to = b.Surfaces[0].Duplicate() as Surface;
            return;
          }
          throw new ConversionException(typeof(Guid), typeof(Surface), "The object with the matching ID is not a surface object.");
        }
      }
      throw new ConversionException(typeof(Guid), typeof(Surface), "No object with a matching ID could be found in any of the open documents.");
    }
  }
}
