/*
 * Converts between Region shapes and Rhino Brep, Hatch and Mesh geometry, handing the actual work
 * to Region's own factory and export methods.
 */
using System;
using System.Linq;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace Grasshopper2.Types.ConversionMethods
{
  public class RegionConversions : ConversionRepository
  {
    #region from geometry to regions
    [Merit(Merit.Fair), Explanation("Converts the planar surface into a filled region.")]
    public static void Convert(Brep brep, out Region to)
    {
      to = Region.CreateFromBrep(brep);
    }

    public static void Convert(Hatch hatch, out Region to)
    {
      // Only the first outer boundary curve of the hatch is used, and all of its inner curves are
      // passed as holes.
      to = Region.CreateFromCurves(hatch.Plane, hatch.Get3dCurves(true)[0], hatch.Get3dCurves(false));
    }
    #endregion

    #region from regions to geometry
    [Merit(Merit.Direct), Explanation("Converts non-disjoint regions into planar surfaces.")]
    public static void Convert(Region region, out Brep to)
    {
      // Exactly one outer boundary is required so that index 0 covers the whole region; a region
      // with zero or several outer boundaries throws.
      if (region.OuterCount == 1)
      {
        to = region.ToBrep(0);
      }
      else
      {
        throw CustomError(typeof(Region), typeof(Brep), "Only regions with a single outer boundary can be converted to planar surfaces.");
      }
    }

    [Merit(Merit.Fair), Explanation("Triangulates the region into a mesh.")]
    public static void Convert(Region region, out Mesh to)
    {
      // The mesh is built with a fixed 0.01 value that does not depend on any document tolerance.
      to = region.ToMesh(0.01);
    }
    #endregion
  }
}
