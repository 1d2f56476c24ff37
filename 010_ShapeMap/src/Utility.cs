/*
 * Thin managed wrappers over native ShapeMap calls. HandleBrep and HandleMesh register geometry
 * natively and return an id string. The other methods pass that string back, parsed with new Guid,
 * to place map borders or map points. Points and curves are marshalled through RhinoCommon's
 * simple-array wrappers and read back after each call. ClearCacheData gathers the UuidList of
 * every solver and map component in all open Grasshopper documents and hands that set to the
 * native cache cleanup.
 */
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime.InteropWrappers;
using ShapeMap.Components;
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;

namespace ShapeMap
{
  public class Utility
  {
    public static string HandleBrep(Brep brep, Plane symmetry, int mode, double fineness, double fix, ref int errCode)
    {
      // Failure is any of: the call returns false, errCode is positive, or the id is empty.
      // errCode is passed by ref, so the caller sees the native code even on failure. Failure here
      // returns an empty string while HandleMesh returns null, so callers must treat both as no
      // result.
      if (!UnsafeNativeMethods.SM_Handle_Brep(Rhino.Runtime.Interop.NativeGeometryConstPointer(brep), ref symmetry, mode, fineness, fix, ref errCode, out Guid guid) || errCode > 0 || guid == Guid.Empty)
      {
        return "";
      }

      return guid.ToString();
    }

    public static string HandleMesh(Mesh mesh, Plane symmetry, int mode, double fix, ref int errCode)
    {
      // Same failure rule as HandleBrep, but failure returns null.
      if (!UnsafeNativeMethods.SM_Handle_Mesh(Rhino.Runtime.Interop.NativeGeometryConstPointer(mesh), ref symmetry, mode, fix, ref errCode, out Guid guid) || errCode > 0 || guid == Guid.Empty)
      {
        return null;
      }

      return guid.ToString();
    }

    public static void ClearCacheData()
    {
      var cacheIds = new List<Guid>();
      // Every open document is scanned, so ids held by components in other documents are included
      // too.
      foreach (GH_Document doc in Instances.DocumentServer)
      {
        foreach (IGH_DocumentObject obj in doc.Objects)
        {
          // ComponentGuid is checked first, and the null check after the as-cast covers an object
          // that reports this id but is a different class.
          if (obj.ComponentGuid == ShapeSolverComponent.StaticId)
          {
            ShapeSolverComponent tmp = obj as ShapeSolverComponent;
            if (tmp != null)
            {
              cacheIds.AddRange(tmp.UuidList);
            }
          }
          if (obj.ComponentGuid == ShapeMapComponent_OBSOLETE.StaticId)
          {
            ShapeMapComponent_OBSOLETE tmp = obj as ShapeMapComponent_OBSOLETE;
            if (tmp != null)
            {
              cacheIds.AddRange(tmp.UuidList);
            }
          }
          if (obj.ComponentGuid == MapToShape.StaticId)
          {
            MapToShape tmp = obj as MapToShape;
            if (tmp != null)
            {
              cacheIds.AddRange(tmp.UuidList);
            }
          }
          if (obj.ComponentGuid == MapToShape_OBSOLETE.StaticId)
          {
            MapToShape_OBSOLETE tmp = obj as MapToShape_OBSOLETE;
            if (tmp != null)
            {
              cacheIds.AddRange(tmp.UuidList);
            }
          }

        }
      }

      var guidlist = new SimpleArrayGuid(cacheIds);
      // The wrapper is disposed only after the native call has finished with its pointer.
      UnsafeNativeMethods.SM_CleanCacheData(guidlist.NonConstPointer());
      guidlist.Dispose();
    }

    public static string GetShapeMapBorderPointPlane(string uuidStr, Point3d pt, Plane plane, double scaleFact, out Curve[] curves)
    {
      var ca = new SimpleArrayCurvePointer();
      nint cp = ca.NonConstPointer();

      // new Guid throws FormatException for a string that is not a valid GUID, such as
      // HandleBrep's empty failure result. On native failure both the curves and the returned id
      // are null; on success the id is a new one from the native side.
      if (!UnsafeNativeMethods.SM_PlaceMapBorder(new Guid(uuidStr), pt, plane, scaleFact, cp, out Guid guid))
      {
        curves = null;
        return null;
      }

      curves = ca.ToNonConstArray();
      return guid.ToString();
    }

    public static string GetShapeMapBorder2Lines(string uuidStr, Line line1, Line line2, bool keepArea, out Curve[] curves)
    {
      var ca = new SimpleArrayCurvePointer();
      nint cp = ca.NonConstPointer();

      // The lines are passed by ref to the native call. They are local copies of value-type
      // parameters, so the caller's lines are not changed.
      if (!UnsafeNativeMethods.SM_PlaceMapBorder2Lines(new Guid(uuidStr), ref line1, ref line2, keepArea, cp, out Guid guid))
      {
        curves = null;
        return null;
      }

      curves = ca.ToNonConstArray();
      return guid.ToString();
    }

    public static int GetMappedPointsOnTarget(string uuidStr, Point3d[] inputPoints, out Point3d[] outputPoints, out Vector3d[] outputVectors, bool pull, bool from3dTo2d, double nsDomainMin = 0, double nsDomainMax = 0)
    {
      var inputSap = new SimpleArrayPoint3d(inputPoints);
      nint inputpp = inputSap.NonConstPointer();

      var sap = new SimpleArrayPoint3d();
      nint sapp = sap.NonConstPointer();

      var san = new SimpleArrayPoint3d();
      nint sanp = san.NonConstPointer();

      // Only raw pointers reach the native call, so the GC.KeepAlive on the next line keeps the
      // input wrapper reachable until the call returns. Without it, the wrapper could be collected
      // and its buffer freed during the call.
      int ret = UnsafeNativeMethods.SM_GetPointsOnTarget(new Guid(uuidStr), inputpp, sapp, sanp, pull, from3dTo2d, nsDomainMin, nsDomainMax);
      GC.KeepAlive(inputSap);
      outputPoints = sap.ToArray();

      // The second output array carries vectors stored as points and is converted element by
      // element; it may be shorter than the point array, or empty.
      Point3d[] outputPoints0 = san.ToArray();
      outputVectors = new Vector3d[outputPoints0.Length];
      for (int i = 0; i < outputPoints0.Length; i++)
      {
        outputVectors[i] = new Vector3d(outputPoints0[i]);
      }

      return ret;
    }

    public static int GetMappedPointOnTarget(string uuidStr, Point3d inputPoint, out Point3d outputPoint, out Vector3d outputVector, bool pull, bool from3dTo2d, double nsDomainMin = 0, double nsDomainMax = 0)
    {
      var inputSap = new Point3d[1];
      inputSap[0] = inputPoint;

      outputPoint = Point3d.Unset;
      outputVector = Vector3d.Unset;

      int ret = GetMappedPointsOnTarget(uuidStr, inputSap, out Point3d[] outputPoints0, out Vector3d[] outputVectors0, pull, from3dTo2d, nsDomainMin, nsDomainMax);
      // A zero native result leaves both outputs Unset, which MapPointToTarget detects through
      // IsValid.
      if (ret == 0) { return 0; }
      outputPoint = outputPoints0[0];
      // When no vectors came back, the vector stays Unset, yet the method still reports success.
      if (outputVectors0.Length != 0)
      {
        outputVector = outputVectors0[0];
      }

      return 1;
    }

    internal static string GetShapeMapBorder2Planes(string uuidStr, Plane plane0, Plane plane1, double scale, out Curve[] borderCurves)
    {
      var ca = new SimpleArrayCurvePointer();
      nint cp = ca.NonConstPointer();

      // Same pattern as GetShapeMapBorderPointPlane, but with two planes and a scale.
      if (!UnsafeNativeMethods.SM_PlaceMapBorder2Planes(new Guid(uuidStr), ref plane0, ref plane1, scale, cp, out Guid guid))
      {
        borderCurves = null;
        return null;
      }

      borderCurves = ca.ToNonConstArray();
      return guid.ToString();
    }
  }
}
