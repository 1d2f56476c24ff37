/*
 * Declares P/Invoke bindings into the native rhcommon_c library, plus three Cdecl delegate types
 * whose instances can be handed to native code as function pointers. Every entry point uses the
 * Cdecl convention and receives native objects as IntPtr handles, so only pointers, blittable
 * Rhino structs and arrays cross the boundary. Some functions share a handle parameter, such as
 * the mesh conduit calls and the ON_3dPointArray and ON_3dPointArrayArray helpers, whose count and
 * copy functions let callers read points back into managed arrays. No declaration checks its
 * arguments; each passes its values straight to the native function.
 */
using System;
using System.Runtime.InteropServices;

namespace Grasshopper2
{
  /// <summary>
  /// Static and internal, so the bindings are never instantiated and are reached only as
  /// UnsafeNativeMethods members from inside this assembly.
  /// </summary>
  internal static class UnsafeNativeMethods
  {
    /// <summary>
    /// Every DllImport below resolves against this name lazily, so a missing library or entry point
    /// throws DllNotFoundException or EntryPointNotFoundException on the first call to that
    /// function, not when the class loads.
    /// </summary>
    private const string LibraryName = "rhcommon_c";

    /// <summary>
    /// Marshals as a Cdecl function pointer returning double; i and o go by reference, so native
    /// code passes addresses and the callee can write through o. A delegate instance handed to
    /// native code must stay referenced on the managed side for as long as native code may call it,
    /// or the garbage collector can reclaim it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate double ScalarField_Type(IntPtr context, ref Rhino.Geometry.Point3d i, ref Rhino.Geometry.Vector3d o);

    /// <summary>
    /// Same parameter shape as ScalarField_Type, but the result is an int rather than a double.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int VectorField_Type(IntPtr context, ref Rhino.Geometry.Point3d i, ref Rhino.Geometry.Vector3d o);

    /// <summary>
    /// Its single Int64 parameter has the same type as the id argument that travels next to each
    /// cancellation callback pointer in the imports below.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int CancellationCallback_Type(Int64 solutionIdHash);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr RHC_GH2_EnablePreview_V01(IntPtr pc, double radius);

    /// <summary>
    /// U1 marshals the return as a one-byte bool; the default four-byte BOOL marshaling would also
    /// read bytes the native function never set.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool RHC_GH2_IsEnabled_V01(IntPtr dc);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void RHC_GH2_DisablePreview_V01(IntPtr dc);

    /// <summary>
    /// The rhino flag is marshaled as a one-byte bool; the Enable, Disable, Append, Memory and
    /// Delete imports below each take a single conduit pointer c.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr RHC_GH2_CreateG2MeshConduit(IntPtr ds, [MarshalAs(UnmanagedType.U1)] bool rhino);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void RHC_GH2_EnableG2MeshConduit(IntPtr c);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void RHC_GH2_DisableG2MeshConduit(IntPtr c);

    /// <summary>
    /// meshes crosses as a raw pointer, so the marshaler does nothing with it; only the one-byte
    /// bool result is converted.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool RHC_GH2_AppendToG2MeshConduit(IntPtr c, IntPtr meshes);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void RHC_GH2_DeleteG2MeshConduit(IntPtr c);

    /// <summary>
    /// Returned as UInt64 so the full unsigned 64-bit value arrives without truncation.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern UInt64 RHC_GH2_G2MeshConduitMemory(IntPtr c);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool RHC_GH2_MeshDrawDirect(IntPtr p, IntPtr meshes, IntPtr ds, UInt64 batchId);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void RHC_GH2_RequestClearCache(IntPtr p);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int RHC_GH2_CacheCount(IntPtr p);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern UInt32 RHC_GH2_MeshAttributeSignature(IntPtr pMesh);

    /// <summary>
    /// [In, Out] asks the marshaler to carry native writes back into points; no length travels with
    /// the array, so pointCount must not exceed points.Length. dim goes by reference and is read
    /// back after the call.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr RHC_ConvexHull2d_R8SR11([In, Out] Rhino.Geometry.Point2d[] points, int pointCount, IntPtr hullIndices, ref int dim);

    /// <summary>
    /// errorCode goes by reference so the native result code lands in the caller's variable;
    /// hullFacetIndices and facetStartIndices are raw pointers with no marshaling.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr RHC_ConvexHull3dMesh_R8SR11([In, Out] Rhino.Geometry.Point3d[] points, int pointCount, double tolerance, double angleTolerance, IntPtr hullFacetIndices, IntPtr facetStartIndices, ref int errorCode);

    /// <summary>
    /// Adds a one-byte weld flag and a cancellation callback pointer with its Int64 id; any
    /// delegate behind that pointer must stay alive until this call returns.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr RHC_ConvexHull3dMesh_R900([In, Out] Rhino.Geometry.Point3d[] points, int pointCount, double tolerance, double angleTolerance, IntPtr hullFacetIndices, IntPtr facetStartIndices, ref int errorCode, [MarshalAs(UnmanagedType.U1)] bool weld, IntPtr cancellationCallback, Int64 id);

    /// <summary>
    /// points and edges each come with their own count, which must not exceed the length of the
    /// array it describes.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr RHC_Mesh2dPointsAndEdges_R8SR11(Rhino.Geometry.Point2d[] points, int pointCount, Rhino.IndexPair[] edges, int edgeCount, [MarshalAs(UnmanagedType.U1)] bool permitVertexAdditions, [MarshalAs(UnmanagedType.U1)] bool permitEdgeSplitting, double tolerance);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr RHC_GH2_Mesh2dPointsAndEdges_V00_R8SR11(Rhino.Geometry.Point2d[] points, int pointCount, Rhino.IndexPair[] edges, int edgeCount, int[] edgeType, [MarshalAs(UnmanagedType.U1)] bool permitVertexAdditions, [MarshalAs(UnmanagedType.U1)] bool permitEdgeSplitting, double tolerance);

    /// <summary>
    /// Edges arrive as three separately counted arrays, boundary, hole and hard, and each count
    /// must fit its own array.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr RHC_GH2_Mesh2dPointsAndEdges_V01_R8SR11(Rhino.Geometry.Point2d[] points, int pointCount, Rhino.IndexPair[] boundaryEdges, int boundaryEdgeCount, Rhino.IndexPair[] holeEdges, int holeEdgeCount, Rhino.IndexPair[] hardEdges, int hardEdgeCount, [MarshalAs(UnmanagedType.U1)] bool permitVertexAdditions, [MarshalAs(UnmanagedType.U1)] bool permitEdgeSplitting, double tolerance);

    /// <summary>
    /// All three arguments are raw native pointers; only the one-byte bool result is marshaled.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool RHC_MeshAffineVertexGradient_R8SR11(IntPtr m, IntPtr valsAtVerts, IntPtr result);

    /// <summary>
    /// queryPoints is a managed array read for queryPointCount elements, while heights is a raw
    /// pointer that gets no marshaling.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool RHC_RhBulkMeshHeight(IntPtr pConstMesh, Rhino.Geometry.Point2d[] queryPoints, int queryPointCount, double tolerance, IntPtr heights);

    /// <summary>
    /// bb goes by reference, so native code receives the address of the caller's box rather than a
    /// copy.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int RHC_GH2_GyroidSeeds_R8SR11(IntPtr context, int maxNSols, double tolerance, double minSeparation, ref Rhino.Geometry.BoundingBox bb, IntPtr results);

    /// <summary>
    /// Takes no context or cancellation pointer; the scalars go by value, and results and
    /// outPolylines are raw pointers.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int RHC_GH2_ModulatedGyroid_R8SR11(double meanx, double sdx, double meany, double sdy, double factor, int maxNSols, double tolerance, double minSeparation, ref Rhino.Geometry.BoundingBox bb, IntPtr results, IntPtr outPolylines);

    /// <summary>
    /// cancellationCb and id lead the argument list here, unlike several other imports, so argument
    /// order has to be checked against each declaration; parallel is a one-byte bool.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int RHC_GH2_SeedTest_R8SR11(IntPtr cancellationCb, Int64 id, int nTest, double meanx, double sdx, double meany, double sdy, double factor, double isovalue, [MarshalAs(UnmanagedType.U1)] bool parallel, IntPtr mesh, IntPtr smoothpoints, int nsmoothpoints, int maxNSols, int maxNCurves, double tolerance, double minSeparation, ref Rhino.Geometry.BoundingBox bb, IntPtr results, IntPtr outPolylines);

    /// <summary>
    /// Here id precedes cancellationCallback, the reverse of the two PopulateLevel imports below.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int RHC_GH2_PopulateImplict_R8SR11(IntPtr context, Int64 id, IntPtr cancellationCallback, IntPtr scalarField, double isovalue, int maxNSols, double tolerance, double minSeparation, ref Rhino.Geometry.BoundingBox bb, IntPtr results);

    /// <summary>
    /// scalarField and isovalueField are untyped pointers; if one comes from a ScalarField_Type
    /// delegate, that delegate must stay referenced until the call returns.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int RHC_GH2_PopulateLevel_R8SR11(IntPtr context, IntPtr cancellationCallback, Int64 id, IntPtr scalarField, IntPtr isovalueField, double isovalue, ref Rhino.Geometry.BoundingBox bb, int maxNSol, double tol, double minSeparation, IntPtr result, [MarshalAs(UnmanagedType.U1)] bool parallel);

    /// <summary>
    /// Takes bb as a raw pointer instead of ref BoundingBox and adds a UInt32 randomSeed after the
    /// parallel flag.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int RHC_GH2_PopulateLevelV02_R8SR13(IntPtr context, IntPtr cancellationCallback, Int64 id, IntPtr scalarField, IntPtr isovalueField, double isovalue, IntPtr bb, int maxNSol, double tol, double minSeparation, IntPtr result, [MarshalAs(UnmanagedType.U1)] bool parallel, UInt32 randomSeed);

    /// <summary>
    /// progressMeter goes by reference, so native code can write to the caller's int during the
    /// call; that address is valid only until the call returns.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int RHC_GH2_IntegralCurves_R8SR11(IntPtr context, IntPtr field, IntPtr cancellationCb, Int64 id, ref int progressMeter, IntPtr outPolylines, IntPtr seeds, double scale, double minSeparation, double maxLength, int maxNCurves, IntPtr reasonsForStopping, double absError, double relError, [MarshalAs(UnmanagedType.U1)] bool parallel);

    /// <summary>
    /// r1 and r2 are copied by value; ptype comes back through a reference and outPolyline is a raw
    /// pointer.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr RHC_GH2_VoronoiEdge_R8SR11(double t, double additiveWeight1, double multiplicativeWeight1, double additiveWeight2, double multiplicativeWeight2, Rhino.Geometry.Point2d r1, Rhino.Geometry.Point2d r2, double angle, double tol, ref int ptype, IntPtr outPolyline);

    /// <summary>
    /// sites, multiplicativeWeights and additiveWeights share the single siteCount, so each of the
    /// three arrays needs at least that many elements.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int RHC_GH2_WeightedVoronoi2d(int siteCount, Rhino.Geometry.Point2d[] sites, double[] multiplicativeWeights, double[] additiveWeights, double t, ref Rhino.Geometry.BoundingBox clipBox, double tolerance, IntPtr cancellationCallback, Int64 id, IntPtr edges, IntPtr edgeSites, IntPtr cells, IntPtr cellSites);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr RHC_GH2_TriangleSoup_R8SR11(IntPtr pc, double radius);

    /// <summary>
    /// This and the next four imports share ScalarField_Type's exact signature: a context pointer,
    /// ref Point3d and ref Vector3d, returning double.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double RHC_GH2_Gyroid_R8SR14(IntPtr context, ref Rhino.Geometry.Point3d i, ref Rhino.Geometry.Vector3d o);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double RHC_GH2_MeshDF_R8SR14(IntPtr context, ref Rhino.Geometry.Point3d i, ref Rhino.Geometry.Vector3d o);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double RHC_GH2_Gaussian_R8SR14(IntPtr context, ref Rhino.Geometry.Point3d i, ref Rhino.Geometry.Vector3d o);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double RHC_GH2_SmoothDF_R8SR14(IntPtr context, ref Rhino.Geometry.Point3d i, ref Rhino.Geometry.Vector3d o);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double RHC_GH2_GenusTwo_R8SR14(IntPtr context, ref Rhino.Geometry.Point3d i, ref Rhino.Geometry.Vector3d o);

    /// <summary>
    /// corners is declared [In] only, whereas cornerSnapDistance is [In, Out] so native writes
    /// reach the managed array; errorCode and warningFlags come back by reference.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr RHC_GH2_BertFitSurface(IntPtr pConstMesh, [In] Rhino.Geometry.Point3d[] corners, int cvCountU, int cvCountV, [MarshalAs(UnmanagedType.U1)] bool meanValueWeights, ref int errorCode, ref int warningFlags, [In, Out] double[] cornerSnapDistance);

    /// <summary>
    /// Returns an IntPtr; the ON_3dPointArray functions below all take such a pointer as pArray.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ON_3dPointArray_New(int capacity);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ON_3dPointArray_Delete(IntPtr pArray);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int ON_3dPointArray_Count(IntPtr pArray);

    /// <summary>
    /// pts gets no length argument, so it has to be allocated with at least
    /// ON_3dPointArray_Count(pArray) elements before the call.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ON_3dPointArray_CopyValues(IntPtr pArray, [In, Out] Rhino.Geometry.Point3d[] pts);

    /// <summary>
    /// The point goes by reference, so native code reads it at the caller's storage address rather
    /// than from a by-value copy.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ON_3dPointArray_Append(IntPtr pArray, ref Rhino.Geometry.Point3d pt);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr ON_3dPointArrayArray_New(int capacity);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ON_3dPointArrayArray_DeleteListAndContent(IntPtr pArray);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int ON_3dPointArrayArray_Count(IntPtr pArray);

    /// <summary>
    /// Gives the point count of one entry, which sizes the array passed to
    /// ON_3dPointArrayArray_PolylineAt for the same index.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int ON_3dPointArrayArray_PointCountAt(IntPtr pArray, int index);

    /// <summary>
    /// Fills retPt by reference for the given entry index and pointIndex; the result is a one-byte
    /// bool.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ON_3dPointArrayArray_Indexer(IntPtr pArray, int index, int pointIndex, ref Rhino.Geometry.Point3d retPt);

    /// <summary>
    /// pPoints is [In, Out] with no length, so it must hold at least
    /// ON_3dPointArrayArray_PointCountAt(pArray, index) points.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ON_3dPointArrayArray_PolylineAt(IntPtr pArray, int index, [In, Out] Rhino.Geometry.Point3d[] pPoints);
  }
}
