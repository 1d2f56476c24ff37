/*
 * Declares the level-set library's C entry points, all Cdecl, grouped by handle kind: native
 * strings, interrupters, float meshes and float grids. New and Create calls return handles that
 * their Delete counterparts release, and the Create and GetMesh calls hand back a new handle
 * rather than changing their inputs. Long grid operations take an interrupter handle that
 * VDB_Interrupter_Interrupt can signal. Bools cross as one-byte U1 values, and arrays pass as
 * pointers to their first element with a separate count.
 */
using System;
using System.Runtime.InteropServices;

namespace ShrinkWrap
{
  /// <summary>
  /// Entry points of the native level-set library (Import.lib). Handles are opaque pointers that the
  /// managed wrappers (Volume, FloatMesh, Interrupter, StringHelper) own and delete.
  /// </summary>
  internal static class UnsafeNativeMethods
  {
    /// <summary>
    /// Returns a raw pointer to native text, which the caller must read itself; the marshaller
    /// frees nothing.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_Version();

    #region string
    /// <summary>
    /// Makes an empty native string holder for parameters named ptrString, released with
    /// VDB_String_Delete.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_String_New();

    /// <summary>
    /// The returned pointer refers to the holder's text, so it is read before the holder is
    /// deleted.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_String_Get(IntPtr ptrString);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void VDB_String_Delete(IntPtr ptrString);
    #endregion

    #region interrupter
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_Interrupter_New();

    /// <summary>
    /// Signals the interrupter, so grid calls that were given this handle can stop early.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void VDB_Interrupter_Interrupt(IntPtr ptrInterrupter);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void VDB_Interrupter_Delete(IntPtr ptrInterrupter);
    #endregion

    #region float mesh
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int VDB_FloatMesh_InvalidIndex();

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_FloatMesh_New(IntPtr ptrConstSource);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void VDB_FloatMesh_Delete(IntPtr ptrMesh);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void VDB_FloatMesh_SetClosed(IntPtr ptrMesh, [MarshalAs(UnmanagedType.U1)] bool closed);

    /// <summary>
    /// Coordinates cross as 32-bit floats, so double values lose digits when packed into this
    /// array; the voxel size travels with them.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void VDB_FloatMesh_AddVertices(IntPtr ptrMesh, int count, float[] vertices, double voxelSize);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void VDB_FloatMesh_AddFaces(IntPtr ptrMesh, int count, int[] faces);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void VDB_FloatMesh_AddVertexColors(IntPtr ptrMesh, int count, int[] colors);

    /// <summary>
    /// ptrString takes a holder from VDB_String_New that the native side can write into alongside
    /// the one-byte result.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool VDB_FloatMesh_IsValid(IntPtr ptrConstMesh, IntPtr ptrString);

    /// <summary>
    /// These counts report what the native mesh holds, which a caller needs in order to size arrays
    /// for the getters below.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int VDB_FloatMesh_VertexCount(IntPtr ptrConstMesh);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int VDB_FloatMesh_FaceCount(IntPtr ptrConstMesh);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int VDB_FloatMesh_VertexColorCount(IntPtr ptrConstMesh);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void VDB_FloatMesh_ScaleVertices(IntPtr ptrMesh, double scale);

    /// <summary>
    /// [In, Out] makes the marshaller copy native writes back into the managed array, which the
    /// caller allocates; the bool reports whether the copy went through.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool VDB_FloatMesh_GetVertices(IntPtr ptrConstMesh, int count, [In, Out] float[] vertices);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool VDB_FloatMesh_GetFaces(IntPtr ptrConstMesh, int count, [In, Out] int[] faces);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool VDB_FloatMesh_GetVertexColors(IntPtr ptrConstMesh, int count, [In, Out] int[] colors);
    #endregion

    #region float grid
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_FloatGrid_New(IntPtr ptrConstSource);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void VDB_FloatGrid_Delete(IntPtr ptrGrid);

    /// <summary>
    /// count tells the native side how many doubles to read from xform, so it must not exceed the
    /// array length.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool VDB_FloatGrid_Transform(IntPtr ptrGrid, int count, double[] xform);

    /// <summary>
    /// These booleans work in place: the first grid is changed, and the other is passed as const
    /// and only read.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool VDB_FloatGrid_BooleanUnion(IntPtr ptrGrid, IntPtr ptrConstOther);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool VDB_FloatGrid_BooleanDifference(IntPtr ptrGrid, IntPtr ptrConstOther);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool VDB_FloatGrid_BooleanIntersection(IntPtr ptrGrid, IntPtr ptrConstOther);

    /// <summary>
    /// Offset and smoothing also change the grid in place and report success as a one-byte bool.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool VDB_FloatGrid_Offset(IntPtr ptrGrid, double offset, IntPtr ptrInterrupter);

    /// <summary>
    /// smoothType crosses as a raw unsigned code, and iterations and width are passed on unchecked.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool VDB_FloatGrid_Smooth(IntPtr ptrGrid, uint smoothType, int iterations, int width, IntPtr ptrInterrupter);

    /// <summary>
    /// Returns a new mesh handle for the surface at isovalue, released with VDB_FloatMesh_Delete;
    /// the grid is only read.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_FloatGrid_GetUniformFloatMesh(IntPtr ptrConstGrid, double isovalue, IntPtr ptrInterrupter);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_FloatGrid_GetAdaptiveFloatMesh(IntPtr ptrConstGrid, double isovalue, double adaptivity, [MarshalAs(UnmanagedType.U1)] bool relaxDisorientedTriangles, IntPtr ptrInterrupter);

    /// <summary>
    /// Exterior and interior band widths set how far the distance field extends outside and inside
    /// the surface; flags crosses as a raw unsigned value.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_FloatGrid_CreateFromMesh(IntPtr ptrConstMesh, double voxelSize, double exteriorBandWidth, double interiorBandWidth, uint flags, IntPtr ptrInterrupter);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_FloatGrid_CreateFromMeshWithColors(IntPtr ptrConstMesh, double voxelSize, double exteriorBandWidth, double interiorBandWidth, uint flags, IntPtr ptrInterrupter);

    /// <summary>
    /// Each count is passed apart from its array and must not exceed the array length, since the
    /// native side reads that many values.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_FloatGrid_CreateFromPoints(int pointCount, double[] points, int radiusCount, double[] radius, double voxelSize, double halfWidth, IntPtr ptrInterrupter);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_FloatGrid_CreateFromPointsWithColors(int pointCount, double[] points, int radiusCount, double[] radius, int colorCount, int[] colors, double voxelSize, double halfWidth, IntPtr ptrInterrupter);

    /// <summary>
    /// Unlike the in-place booleans, these leave both inputs untouched and return a new grid
    /// handle, released with VDB_FloatGrid_Delete.
    /// </summary>
    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_FloatGrid_CreateFromBooleanUnion(IntPtr ptrConstGrid0, IntPtr ptrConstGrid1);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_FloatGrid_CreateFromBooleanDifference(IntPtr ptrConstGrid0, IntPtr ptrConstGrid1);

    [DllImport(Import.lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr VDB_FloatGrid_CreateFromBooleanIntersection(IntPtr ptrConstGrid0, IntPtr ptrConstGrid1);
    #endregion
  }
}
