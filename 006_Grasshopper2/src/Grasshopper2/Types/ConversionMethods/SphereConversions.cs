/*
 * Builds Rhino spheres from planes, surfaces and breps. A surface is accepted only when
 * TryGetCompleteSphere finds it both spherical and closing over the whole sphere.
 */
using System;
using System.Linq;
using Grasshopper2.Types.Conversion;
using Rhino.Geometry;

namespace Grasshopper2.Types.ConversionMethods
{
  public class SphereConversions : ConversionRepository
  {
    [Merit(Merit.Weird), Explanation("Creates a unit sphere around the plane origin.")]
    public static void Convert(Plane from, out Sphere to)
    {
      // Only the plane origin is used, with radius 1; the plane's orientation is discarded.
      to = new Sphere(from.Origin, 1.0);
    }

    [Merit(Merit.Direct), Explanation("Converts spherical surfaces into spheres.")]
    public static void Convert(Surface from, out Sphere to)
    {
      if(TryGetCompleteSphere(from, out to))
      {
        return;
      }
      throw CustomError(typeof(Surface), typeof(Sphere), "Only surfaces which cover an entire sphere can be converted into spheres.");
    }

    [Merit(Merit.Direct), Explanation("Converts spherical polysurfaces into spheres.")]
    public static void Convert(Brep from, out Sphere to)
    {
      // A single face whose IsSurface is true is required, so trimmed faces and multi-face breps
      // throw; the face's underlying surface is what gets tested.
      if(from.Faces.Count == 1 && from.Faces[0].IsSurface && TryGetCompleteSphere(from.Faces[0].UnderlyingSurface(), out to))
      {
        return;
      }

      throw CustomError(typeof(Brep), typeof(Sphere), "Only single untrimmed surfaces which cover an entire sphere can be converted into spheres.");
    }

    private static bool TryGetCompleteSphere(Surface surface, out Sphere sphere)
    {
      // TryGetSphere also matches partial spherical patches, so the closure and pole checks below
      // are needed to reject those.
      if(!surface.TryGetSphere(out sphere))
      {
        return false;
      }

      // Side indices 0 to 3 are south, east, north and west. A surface closed in U must collapse
      // its south and north sides to poles, and one closed in V must collapse its east and west
      // sides.
      if (surface.IsClosed(0))
        return surface.IsSingular(0) && surface.IsSingular(2);

      return surface.IsClosed(1) && surface.IsSingular(1) && surface.IsSingular(3);
    }
  }
}
