/*
 * Sorts arbitrary objects into surface-like kinds (a plain Surface, a Brep or a SubD) and turns
 * them into a requested surface form. IsSurface tests the exact runtime type for Brep and SubD and
 * assignability for Surface. Cast then downcasts into one of three out slots, while Convert builds
 * a Brep or Surface from primitives or falls back to the conversion server. CastOrConvert tries
 * the cast and only converts when it finds nothing. ToBrep, ToSurface, ToNurbsSurface and ToSubD
 * all build on it, and report problems through out strings rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Grasshopper.Base;
using Grasshopper.Types;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Shapes;
using Prose;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper.Parameters.Standard
{
  public static class SurfaceBroker
  {
    /// <summary>
    /// Handles are compared for equality, so only the exact Brep and SubD types match and derived
    /// types fall through to the Surface test.
    /// </summary>
    private static readonly RuntimeTypeHandle _brepHandle = typeof(Brep).TypeHandle;
    private static readonly RuntimeTypeHandle _subdHandle = typeof(SubD).TypeHandle;

    public static SurfaceLikeType IsSurface(object data)
    {
      if (data is null) return SurfaceLikeType.None;

      var type = data.GetType();
      var hndl = type.TypeHandle;
      if (hndl.Equals(_brepHandle)) return SurfaceLikeType.Brep;
      if (hndl.Equals(_subdHandle)) return SurfaceLikeType.SubD;
      // Any type assignable to Surface counts as Surf, which includes NurbsSurface, RevSurface and
      // BrepFace.
      return typeof(Surface).IsAssignableFrom(type) ? SurfaceLikeType.Surf : SurfaceLikeType.None;
    }

    public static SurfaceLikeType Cast
    (
      object            data,
      out Surface       p1,
      out Brep          p3,
      out SubD          p4
    )
    {
      // Classifies first, so the private overload never has to inspect the type itself.
      return Cast(data, IsSurface(data), out p1, out p3, out p4);
    }

    private static SurfaceLikeType Cast
    (
      object            data,
      SurfaceLikeType   type,
      out Surface       p1,
      out Brep          p3,
      out SubD          p4
    )
    {
      p1 = null;
      p3 = null;
      p4 = null;
      // For Surf, Brep or SubD exactly one out slot is filled. None leaves all three null, and any
      // other enum value throws.
      switch (type)
      {
        case SurfaceLikeType.Surf: p1 = (Surface) data; break;
        case SurfaceLikeType.Brep: p3 = (Brep) data; break;
        case SurfaceLikeType.SubD: p4 = (SubD) data; break;
        default:                   throw new ArgumentOutOfRangeException();
        case SurfaceLikeType.None: return type;
      }
      return type;
    }

    public static SurfaceLikeType Convert
    (
      object            data,
      out Surface       p1,
      out Brep          p3,
      out SubD          p4
    )
    {
      p1 = null;
      p3 = null;
      p4 = null;
      // Null is reported as None with all outputs null, before any pattern matching.
      if (data is null) return SurfaceLikeType.None;

      switch (data)
      {
        // Boxes and bounding boxes always come back as Breps.
        case Box    box:  p3 = box.ToBrep();                                                            return SurfaceLikeType.Brep;
        case BoundingBox r: p3 = r.ToBrep();                                                            return SurfaceLikeType.Brep;
        // A shell tube becomes a surface revolved from its profile about its axis; any other tube
        // becomes a Brep.
        case Tube   tube: if (tube.IsShell) { p1 = RevSurface.Create(tube.Profile, tube.Axis);          return SurfaceLikeType.Surf; }
                          else              { p3 = tube.ToBrep();                                       return SurfaceLikeType.Brep; }
        // A sphere becomes a single revolved surface rather than a Brep.
        case Sphere sph:  p1 = sph.ToRevSurface();                                                      return SurfaceLikeType.Surf;
      }

      // Any other input goes to the conversion server, and a merit above Zilch counts as a Brep
      // result.
      return ConversionServer.Convert(data, out p3, out _) != Merit.Zilch ? SurfaceLikeType.Brep : SurfaceLikeType.None;
    }

    public static SurfaceLikeType CastOrConvert
    (
      object                  data,
      out Surface             p1,
      out Brep                p3,
      out SubD                p4
    )
    {
      var type = IsSurface(data);
      // The Cast path always wins when it applies, so existing surfaces are passed on as they are
      // rather than converted.
      return type != SurfaceLikeType.None ? Cast(data, type, out p1, out p3, out p4) : Convert(data, out p1, out p3, out p4);
    }


    public static Brep ToBrep(object datum)
    {
      if (datum is null) return null;
      
      // A Brep input is returned as the same object, without the classification switch.
      if (datum is Brep brep) return brep;

      switch (CastOrConvert(datum, out var surface, out brep, out var subD))
      {
        // None gives null, so a list result from ToBreps can contain nulls.
        default:                   return null;
        case SurfaceLikeType.Brep: return brep;
        case SurfaceLikeType.Surf: return surface.ToBrep();
        case SurfaceLikeType.SubD: return subD.ToBrep();
      }
    }

    public static IEnumerable<Brep> ToBreps(IEnumerable<object> data)
    {
      // A null sequence yields nothing. Otherwise each item yields exactly one result, in order.
      if (data is null) yield break;
      foreach (var datum in data)
        yield return ToBrep(datum);
    }


    public static Surface ToSurface(object datum, out string failure)
    {
      if (datum is null)
      {
        failure = "Surface is a null value.";
        return null;
      }

      // failure stays null on every successful path below.
      failure = null;

      switch (CastOrConvert(datum, out var surf, out var brep, out var subd))
      {
        case SurfaceLikeType.Surf:
          return surf;
        case SurfaceLikeType.Brep:
          // A single face is returned as the BrepFace itself, which is a Surface.
          if (brep.Faces.Count == 1) return brep.Faces[0];
          failure = "A brep with multiple faces cannot be converted into a single surface.";
          return null;
        case SurfaceLikeType.SubD:
          // A one-face SubD is turned into a Brep first, and its only face is returned.
          if (subd.Faces.Count == 1) return subd.ToBrep().Faces[0];
          failure = "A subdivision surface with multiple faces cannot be converted into a single surface.";
          return null;
        default:
          failure = "Value is not a known surface type.";
          return null;
      }
    }

    public static NurbsSurface ToNurbsSurface(object datum, out string warning, out string error)
    {
      Surface surface = null;
      warning = null;
      error = null;

      // A null datum falls to the default branch, because IsSurface and Convert both report None
      // for it.
      switch (CastOrConvert(datum, out var surf, out var brep, out var subd))
      {
        case SurfaceLikeType.Surf:
          surface = surf;
          break;
        case SurfaceLikeType.Brep:
          if (brep.Faces.Count == 1)
          {
            // Using the untrimmed underlying surface is why trimmed faces get a warning.
            if (!brep.Faces[0].IsSurface)
              warning = "Trimmed faces lose their trimming curves when they are converted into Nurbs surfaces.";
            surface = brep.Faces[0].UnderlyingSurface();
          }
          else
            error = "Multi face breps cannot be converted into single nurbs surfaces.";

          break;
        case SurfaceLikeType.SubD:
          if (subd.Faces.Count == 1)
          {
            warning = "SubDs are converted into Nurbs surfaces using an approximation algorithm.";
            surface = subd.ToBrep().Faces[0].UnderlyingSurface();
          }
          else
            error = "SubDs with multiple faces cannot be converted into single nurbs surfaces.";

          break;
        default:
          if (datum is null)
            error = "Surface is a null value.";
          else
            error = $"Data of type '{Naming.Format(datum.GetType())}' is not a known kind of surface.";
          break;
      }

      // Every failure branch above leaves surface null and error set, so it ends here.
      if (surface is null)
        return null;

      if (surface is NurbsSurface nurbsSurface)
        return nurbsSurface;

      // Reached only for non-Nurbs surfaces, such as a revolved surface from a sphere or a face's
      // underlying surface.
      nurbsSurface = surface.ToNurbsSurface();

      if (nurbsSurface is null)
      {
        error = $"Data of type '{Naming.Format(datum.GetType())}' could not be converted into a Nurbs surface.";
        return null;
      }

      // A successful conversion returns with a warning that names the original input's type.
      warning = $"Surfaces of type '{Naming.Format(datum.GetType())}' must be converted into Nurbs surfaces.";
      return nurbsSurface;
    }

    public static SubD ToSubD(object datum, out string failure)
    {
      if (datum is null)
      {
        failure = "Surface is a null value.";
        return null;
      }

      failure = null;

      switch (CastOrConvert(datum, out var surf, out var brep, out var subD))
      {
        case SurfaceLikeType.Surf:
          // Creation can return null, which is reported through failure while null is still
          // returned.
          var subD1 = SubD.CreateFromSurface(surf, SubDFromSurfaceMethods.SubDFriendlyFit, true);
          if (subD1 is null) failure = "Surface type could not be converted into a subdivision surface.";
          return subD1;
        case SurfaceLikeType.Brep:
          if (brep.Faces.Count == 1)
          {
            // The single face is duplicated as its own Brep and shrunk to its edges. Its Nurbs
            // form then recurses through the Surf branch.
            var faceBrep = brep.Faces[0].DuplicateFace(false);
            faceBrep.Faces[0].ShrinkSurfaceToEdge();
            return ToSubD(faceBrep.Faces[0].ToNurbsSurface(), out failure);
          }

          failure = "A brep with multiple faces cannot be converted into a subivision surface.";
          return null;
        case SurfaceLikeType.SubD:
          // SubD input is returned as the same object, without conversion.
          return subD;
        default:
          failure = "Value is not a known surface type.";
          return null;
      }
    }
  }
}
