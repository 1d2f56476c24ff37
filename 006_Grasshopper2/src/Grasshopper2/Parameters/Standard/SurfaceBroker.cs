/*
 * Turns arbitrary data into Rhino surface-like geometry, reporting which of surface, polysurface
 * (Brep) or SubD it became. IsSurface classifies values that already are geometry, Cast only
 * unpacks them, and Convert handles everything else: document object ids, bounding boxes and
 * values the ConversionServer can turn into a Brep or a Surface. CastOrConvert picks between those
 * two paths. ToBrep, ToSurface, ToNurbsSurface and ToSubD build on it, reshaping the result into
 * one target type and reporting failures as text.
 */
using Eto.Drawing;
using Grasshopper2.Types;
using Grasshopper2.Types.Conversion;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using static Grasshopper2.Prose;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Grasshopper2.Parameters.Standard
{
  public static class SurfaceBroker
  {
    /// <summary>
    /// Type handles are cached once so classification only compares handles, with no type checks
    /// per call.
    /// </summary>
    private static readonly RuntimeTypeHandle _brepHandle = typeof(Brep).TypeHandle;
    private static readonly RuntimeTypeHandle _subdHandle = typeof(SubD).TypeHandle;

    public static SurfaceLikeType IsSurface(object data)
    {
      if (data == null)
        return SurfaceLikeType.None;

      Type type = data.GetType();
      var typeHandle = type.TypeHandle;
      // Brep and SubD match only on their exact runtime type, while any Surface subclass matches
      // through IsAssignableFrom.
      if (typeHandle.Equals(_brepHandle))
        return SurfaceLikeType.Brep;
      if (typeHandle.Equals(_subdHandle))
        return SurfaceLikeType.SubD;
      if (typeof(Surface).IsAssignableFrom(type))
        return SurfaceLikeType.Surf;

      return SurfaceLikeType.None;
    }

    public static SurfaceLikeType Cast(object data, out Surface p1,
      out Brep p3, out SubD p4)
      => Cast(data, IsSurface(data), out p1, out p3, out p4);

    /// <summary>
    /// Sets exactly one out argument, matching the given type, and leaves the others null. Values
    /// outside the four enum members throw.
    /// </summary>
    private static SurfaceLikeType Cast(object data, SurfaceLikeType type,
      out Surface p1, out Brep p3, out SubD p4)
    {
      p1 = null;
      p3 = null;
      p4 = null;

      switch (type)
      {
        case SurfaceLikeType.Surf:
          p1 = (Surface) data;
          return type;
        case SurfaceLikeType.Brep:
          p3 = (Brep) data;
          return type;
        case SurfaceLikeType.SubD:
          p4 = (SubD) data;
          return type;
        case SurfaceLikeType.None:
          return type;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    public static SurfaceLikeType Convert(object data, out Surface p1,
      out Brep p3, out SubD p4)
    {
      // Discards the merit and explanation for callers that only need the geometry.
      Merit _;
      string __;
      return Convert(data, out p1, out p3, out p4, out _, out __);
    }

    internal static SurfaceLikeType Convert(object data, out Surface p1,
      out Brep p3, out SubD p4, out Merit merit, out string explanation)
    {
      p1 = null;
      p3 = null;
      p4 = null;
      // Starts as Direct, so a null, an id or a bounding box reports Direct and only a failed
      // ConversionServer attempt downgrades it.
      merit = Merit.Direct;
      explanation = null;

      if (data == null)
        return SurfaceLikeType.None;

      if (data is Guid id)
        return ConvertReferencedObject(id, out p1, out p3, out p4);
      if (data is BoundingBox box)
      {
        p3 = box.ToBrep();
        return SurfaceLikeType.Brep;
      }
      // Brep conversion is tried before Surface conversion. If both fail, merit and explanation
      // come from the second attempt, and the fallback below overwrites them anyway.
      if (ConversionServer.Convert(data, out p3, out merit, out explanation))
        return SurfaceLikeType.Brep;
      if (ConversionServer.Convert(data, out p1, out merit, out explanation))
        return SurfaceLikeType.Surf;

      merit = Merit.Zilch;
      explanation = null;

      return SurfaceLikeType.None;
    }

    /// <summary>
    /// Only the first open document that contains the id decides the result. If that object's
    /// geometry is none of the handled types, None is returned without searching the remaining
    /// documents.
    /// </summary>
    private static SurfaceLikeType ConvertReferencedObject(Guid id, out Surface p1,
      out Brep p3, out SubD p4)
    {
      p1 = null;
      p3 = null;
      p4 = null;

      foreach (var doc in RhinoDoc.OpenDocuments())
      {
        RhinoObject result = doc.Objects.FindId(id);
        if (result == null)
          continue;

        if (result.Geometry is SubD subd)
        {
          // The result is a duplicate, so callers never hold the geometry that belongs to the
          // document object.
          p4 = (SubD) subd.Duplicate();
          return SurfaceLikeType.SubD;
        }

        if (result.Geometry is Brep brep)
        {
          p3 = brep.DuplicateBrep();
          return SurfaceLikeType.Brep;
        }

        // Extrusion derives from Surface, so this check must come before the Surface check, or
        // extrusions would be returned as plain surfaces instead of Breps.
        if (result.Geometry is Extrusion extrusion)
        {
          p3 = extrusion.ToBrep();
          return SurfaceLikeType.Brep;
        }

        if (result.Geometry is Surface surface)
        {
          p1 = (Surface) surface.Duplicate();
          return SurfaceLikeType.Surf;
        }

        return SurfaceLikeType.None;
      }

      return SurfaceLikeType.None;
    }

    public static SurfaceLikeType CastOrConvert(object data, out Surface p1,
      out Brep p3, out SubD p4)
    {
      SurfaceLikeType t = IsSurface(data);
      return t == SurfaceLikeType.None ? Convert(data, out p1, out p3, out p4)
        : Cast(data, t, out p1, out p3, out p4);
    }

    internal static SurfaceLikeType CastOrConvert(object data, out Surface p1,
      out Brep p3, out SubD p4, out Merit merit, out string explanation)
    {
      SurfaceLikeType t = IsSurface(data);

      // Values that already are surface-like skip conversion and always report Direct merit with
      // no explanation.
      if (t != SurfaceLikeType.None)
      {
        merit = Merit.Direct;
        explanation = null;
        return Cast(data, t, out p1, out p3, out p4);
      }

      return Convert(data, out p1, out p3, out p4, out merit, out explanation);
    }

    public static Brep ToBrep(object datum)
    {
      if (datum == null)
        return null;
      // An existing Brep is returned as the same instance, not a copy.
      if (datum is Brep b)
        return b;

      switch (CastOrConvert(datum, out Surface s, out Brep bb, out SubD sb))
      {
        case SurfaceLikeType.Brep:
          return bb;
        case SurfaceLikeType.Surf:
          return s.ToBrep();
        case SurfaceLikeType.SubD:
          return sb.ToBrep(SubDToBrepOptions.DefaultPacked);
        default:
          return null;
      }
    }

    /// <summary>
    /// Yields lazily, one item per input, including null for items that can't be converted, so
    /// output positions line up with input positions.
    /// </summary>
    public static IEnumerable<Brep> ToBreps(IEnumerable<object> data)
    {
      if (data == null)
        yield break;

      foreach (object datum in data)
        yield return ToBrep(datum);
    }

    public static Surface ToSurface(object datum, out string failure)
    {
      if (datum == null)
      {
        failure = "Surface is a null value.";
        return null;
      }

      failure = null;
      switch (CastOrConvert(datum, out Surface s, out Brep b, out SubD sub))
      {
        case SurfaceLikeType.Surf:
          return s;
        case SurfaceLikeType.Brep:
          // A BrepFace is itself a Surface, so a one-face Brep yields its face directly. Two or
          // more faces give a failure message.
          if (b.Faces.Count == 1)
            return b.Faces[0];
          failure = "A polysurface cannot be converted into a single surface.";
          return null;
        case SurfaceLikeType.SubD:
          if (sub.Faces.Count == 1)
            return sub.ToBrep().Faces[0];
          failure = "A subdivision surface with multiple faces cannot be converted into a single surface.";
          return null;
        default:
          failure = "Value is not a known surface type.";
          return null;
      }
    }

    public static NurbsSurface ToNurbsSurface(object datum,
      out string warning, out string error)
    {
      Surface surface = null;

      warning = null;
      error = null;
      if (datum == null)
      {
        error = "Surface is a null value.";
        return null;
      }

      switch (CastOrConvert(datum, out Surface s, out Brep b, out SubD sub))
      {
        case SurfaceLikeType.Surf:
          surface = s;
          break;
        case SurfaceLikeType.Brep:
          if (b.Faces.Count == 1)
          {
            // IsSurface is false when the face is trimmed, and its underlying surface drops those
            // trims.
            if (!b.Faces[0].IsSurface)
              warning = "Trimmed faces lose their trimming curves when they are converted into NURBS surfaces.";
            surface = b.Faces[0].UnderlyingSurface();
          }
          else
            error = "A polysurface cannot be converted into a single NURBS surface.";
          break;
        case SurfaceLikeType.SubD:
          if (sub.Faces.Count == 1)
          {
            warning = "SubDs are converted into NURBS surfaces using an approximation algorithm.";
            // Only the first face of the packed Brep is used. This is valid because the SubD was
            // checked to have a single face.
            surface = sub.ToBrep(SubDToBrepOptions.DefaultPacked).Faces[0].UnderlyingSurface();
          }
          else
            error = "SubDs with multiple faces cannot be converted into single NURBS surfaces.";
          break;
        default:
          error = $"Data of type '{Naming.Format(datum.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}' is not a known kind of surface.";
          break;
      }

      if (surface == null)
        return null;

      // A native NurbsSurface passes through with no warning.
      if (surface is NurbsSurface nurbs)
        return nurbs;

      nurbs = surface.ToNurbsSurface();
      if (nurbs == null)
      {
        error = $"Data of type '{Naming.Format(datum.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}' could not be converted into a NURBS surface.";
        return null;
      }

      // This replaces any earlier warning, such as the trimmed-face warning, whenever the surface
      // had to be rebuilt as NURBS.
      warning = $"Surfaces of type '{Naming.Format(datum.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}' must be converted into NURBS surfaces.";
      return nurbs;
    }

    public static SubD ToSubD(object datum, out string failure)
    {
      if (datum == null)
      {
        failure = "Surface is a null value.";
        return null;
      }

      failure = null;
      switch (CastOrConvert(datum, out Surface s, out Brep b, out SubD sub))
      {
        case SurfaceLikeType.Surf:
          // Passing true keeps the surface's corners in the fitted SubD. A null result is still
          // returned, alongside the failure text.
          var subd = SubD.CreateFromSurface(s, SubDFromSurfaceMethods.SubDFriendlyFit, true);
          if (subd == null)
            failure = "Surface type could not be converted into a subdivision surface.";
          return subd;
        case SurfaceLikeType.Brep:
          if (b.Faces.Count == 1)
          {
            // The face is copied untrimmed and shrunk to its edges. Its NURBS form then comes back
            // through this method on the Surface path.
            Brep result = b.Faces[0].DuplicateFace(false);
            result.Faces[0].ShrinkSurfaceToEdge();
            return ToSubD(result.Faces[0].ToNurbsSurface(), out failure);
          }
          failure = "A polysurface cannot be converted into a subdivision surface.";
          return null;
        case SurfaceLikeType.SubD:
          // An existing SubD is returned as the same instance.
          return sub;
        default:
          failure = "Value is not a known surface type.";
          return null;
      }
    }
  }
}
