/*
 * Declares the managed entry points into the native PT_SDK library through P/Invoke, all using the
 * Cdecl calling convention. Native objects cross the boundary as opaque IntPtr handles, each
 * annotated with the native type it must point at. Rhino value structs such as Point3d, Line,
 * Vector3d and BoundingBox travel by value, by ref or inside arrays. Most calls return a bool
 * marshaled as a single byte. The list helpers at the end follow a New, Append or CopyValues, then
 * Delete cycle, and the caller holds each handle from creation until it is deleted.
 */
using System;
using System.Runtime.InteropServices;
using Rhino.Geometry;

/// <summary>
/// Holds only extern declarations. Being internal, it lets code in this assembly call the native
/// library directly while keeping it hidden from other assemblies.
/// </summary>
internal class UnsafeNativeMethods
{
  /// <summary>
  /// The private constructor stops the class from being instantiated; every member is a static
  /// extern.
  /// </summary>
  private UnsafeNativeMethods()
  {
  }

  /// <summary>
  /// MarshalAs U1 reads the return value as one byte, matching a C++ bool, instead of the default
  /// four-byte Win32 BOOL. lineEdges is [In, Out], so values the native side writes into it are
  /// copied back to the caller. lineCount must equal lineEdges.Length, because the native code
  /// receives only a pointer. Unlike most declarations here, dir is a Vector3d passed by value, not
  /// by ref.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_CalcEdges")]
	internal static extern bool PTC_CalcEdges(/*ON_BrepArray*/IntPtr pConstBrep, int lineCount, [In, Out] Line[] lineEdges, int pullMode, /*ON_PolylineArray*/IntPtr edges, Vector3d dir);

  /// <summary>
  /// Both arguments are raw handles. The caller must supply pointers of the annotated native types,
  /// because nothing on this side checks them.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PT_CalcMeshes2")]
	internal static extern bool PT_CalcMeshes2(/*ON_MeshArray3D*/IntPtr lineFaces, /*ON_SimpleArray<ON_Mesh*>*/IntPtr pMeshArray);


    /// <summary>
    /// Returns a plain 32-bit int with no MarshalAs, and nothing here interprets the value.
    /// </summary>
    [DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_SquareTheGrid")]
    internal static extern int PTC_SquareTheGrid(/*Grid*/IntPtr grid);



  /// <summary>
  /// Each bool argument carries MarshalAs U1, so it is sent as one byte rather than a four-byte
  /// BOOL. The two flags are adjacent and of the same type, so passing them in swapped order still
  /// compiles.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PT_DivideCurveByDistance")]
	internal static extern bool PT_DivideCurveByDistance(/*ON_Curve*/IntPtr pConstCurve, /*ON_PointArray*/IntPtr pDividePoints, double distance, [MarshalAs(UnmanagedType.U1)] bool round, [MarshalAs(UnmanagedType.U1)] bool roundMethod, double tolerance);

	/// <summary>
	/// The argument order is curve, distance, u, output point array, tolerance. The next
	/// declaration has exactly the same signature.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_DivideCurveByLength_ref")]
	internal static extern bool PTC_DivideCurveByLength_ref(/*ON_Curve*/IntPtr pConstCurve, double distance, double u, /*ON_PointArray*/IntPtr pDividePoints, double tolerance);

	/// <summary>
	/// Identical in signature to PTC_DivideCurveByLength_ref. Calling one where the other was meant
	/// compiles without complaint and only changes which native export runs.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_DivideCurveByChordDistance_ref")]
	internal static extern bool PTC_DivideCurveByChordDistance_ref(/*ON_Curve*/IntPtr pConstCurve, double distance, double u, /*ON_PointArray*/IntPtr pDividePoints, double tolerance);

	/// <summary>
	/// listLength must equal parameters.Length, since a double[] reaches native code as a pointer
	/// to its first element with no length attached. normalize is sent as one byte.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_DivideCurveByVariableDistance")]
	internal static extern bool PTC_DivideCurveByVariableDistance(/*ON_Curve*/IntPtr pConstCurve, int listLength, double[] parameters, /*ON_PointArray*/IntPtr dividePoints, [MarshalAs(UnmanagedType.U1)] bool normalize);

	/// <summary>
	/// Each axis passes its count immediately before its array: uListLength with uParameters,
	/// vListLength with vParameters. The normalize flag comes after both pairs, and the output
	/// point array comes last.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_DivideSurfaceByVariableDistances")]
	internal static extern bool PTC_DivideSurfaceByVariableDistances(/*ON_Surface*/IntPtr pConstSurface, int uListLength, double[] uParameters, int vListLength, double[] vParameters, [MarshalAs(UnmanagedType.U1)] bool normalize, /*ON_PointArray*/IntPtr dividePoints);


    /// <summary>
    /// The double dis comes before the output point array, and the one-byte addEnd flag comes last.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_DivideCurveByChordLength")]
	internal static extern bool PTC_DivideCurveByChordLength(/*ON_Curve*/IntPtr pConstCurve, double dis, /*ON_PointArray*/IntPtr dividePoints, [MarshalAs(UnmanagedType.U1)] bool addEnd);

    /// <summary>
    /// The EntryPoint string must match the native export exactly, spelling included, or the first
    /// call throws EntryPointNotFoundException; the C# method name may change freely. The u and v
    /// arguments are interleaved in pairs (uMode, vMode, uNum, vNum, uDis, vDis, and so on).
    /// Swapping a pair still compiles because both members share a type.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_DivideSurfaceByNymberAndDistance")]
	internal static extern bool PTC_DivideSurfaceByNymberAndDistance(/*ON_Surface*/IntPtr srf, [MarshalAs(UnmanagedType.U1)] bool uMode, [MarshalAs(UnmanagedType.U1)] bool vMode, int uNum, int vNum, double uDis, double vDis, [MarshalAs(UnmanagedType.U1)] bool uRound, [MarshalAs(UnmanagedType.U1)] bool vRound, [MarshalAs(UnmanagedType.U1)] bool uRoundMethod, [MarshalAs(UnmanagedType.U1)] bool vRoundMethod, /*ON_PointArray*/IntPtr dividePoints);

	/// <summary>
	/// Here grid sits before the extend and preview flags, and the u and v doubles come last. The
	/// two declarations that follow instead put u and v before grid, so argument positions do not
	/// carry over between them.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_DivideSurfaceByChordLength")]
	internal static extern bool PTC_DivideSurfaceByChordLength(/*ON_Surface*/IntPtr pConstSurface, double udis, double vdis, /*Grid*/IntPtr grid, [MarshalAs(UnmanagedType.U1)] bool extend, [MarshalAs(UnmanagedType.U1)] bool preview, double u, double v);

  /// <summary>
  /// Takes a single grid handle, so any effect lands on the native object that the pointer refers
  /// to.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_CleanGrid")]
	internal static extern bool PTC_CleanGrid(/*Grid*/IntPtr inGrid);

	/// <summary>
	/// The doubles run udis, vdis, u, v, and the grid handle is last. The next declaration shares
	/// this signature.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_DivideSurfaceByDomainLength")]
	internal static extern bool PTC_DivideSurfaceByDomainLength(/*ON_Surface*/IntPtr srf, double udis, double vdis, double u, double v, /*Grid*/IntPtr grid);

	/// <summary>
	/// The same signature as PTC_DivideSurfaceByDomainLength; the export name keeps its spelling
	/// "Cord" as it stands.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_DivideSurfaceByDomainCordDistance")]
	internal static extern bool PTC_DivideSurfaceByDomainCordDistance(/*ON_Surface*/IntPtr srf, double udis, double vdis, double u, double v, /*Grid*/IntPtr grid);

	/// <summary>
	/// Takes two handles: ptsRefs, annotated as a model component reference list, and the grid.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_OrderPointsByName")]
	internal static extern bool PTC_OrderPointsByName(/*ONX_ModelComponentRefList*/IntPtr ptsRefs, /*Grid*/IntPtr grid);

	/// <summary>
	/// The four ints shiftX, shiftY, baseX and baseY appear in this order in every panel and
	/// pattern generator below. Because all four are int, a misordered call compiles silently.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GenerateCustomPanels")]
	internal static extern bool PTC_GenerateCustomPanels(/*IGrid*/IntPtr grid, /*ON_SimpleArray<ON_Curve*>*/IntPtr custom2dCrvs, int shiftX, int shiftY, int baseX, int baseY, /*ON_SimpleArray<ON_Curve*>*/IntPtr mapped3dCrvs);

	/// <summary>
	/// Adds weightGrid and crvs3d, annotated as a simple array of ON_ArrayCurve pointers, in place
	/// of the single custom curve array used by PTC_GenerateCustomPanels.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GenerateCustomPanelsVar_List")]
	internal static extern bool PTC_GenerateCustomPanelsVar_List(/*IGrid*/IntPtr grid, /*Grid*/IntPtr weightGrid, /*ON_SimpleArray<ON_ArrayCurve*>*/IntPtr crvs3d, int shiftX, int shiftY, int baseX, int baseY, /*ON_SimpleArray<ON_Curve*>*/IntPtr mapped3dCrvs);

	/// <summary>
	/// Takes separate startCrvs and endCrvs handles where the _List variant takes one crvs3d. The
	/// shift and base ints and the mapped output follow them in the same order.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GenerateCustomPanelsVar_Mean")]
	internal static extern bool PTC_GenerateCustomPanelsVar_Mean(/*IGrid*/IntPtr grid, /*Grid*/IntPtr weightGrid, /*ON_SimpleArray<ON_ArrayCurve*>*/IntPtr startCrvs, /*ON_SimpleArray<ON_ArrayCurve*>*/IntPtr endCrvs, int shiftX, int shiftY, int baseX, int baseY, /*ON_SimpleArray<ON_Curve*>*/IntPtr mapped3dCrvs);

	/// <summary>
	/// All three arguments are handles: the source grid, the centerGrid grid and a brep named
	/// baseSrf.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_ExtractCenterGrid")]
	internal static extern bool PTC_ExtractCenterGrid(/*IGrid*/IntPtr grid, /*Grid*/IntPtr centerGrid, /*ON_Brep**/IntPtr baseSrf);

	/// <summary>
	/// count must equal points.Length, because the native side sees only a pointer to the first
	/// Point3d.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_AddPanelingPoints")]
	internal static extern bool PTC_AddPanelingPoints(int count, Rhino.Geometry.Point3d[] points, /*ONX_Model**/IntPtr constPrefexString);

	/// <summary>
	/// The group flag is sent as one byte after the two handles.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_AddGridToContext")]
	internal static extern bool PTC_AddGridToContext(/*Grid*/IntPtr grid, /*ONX_Model**/IntPtr constPrefexString, [MarshalAs(UnmanagedType.U1)] bool group);

	/// <summary>
	/// basePt, uDir and vDir go by ref, so the native side receives pointers to the caller's
	/// structs. C# allows ref only on variables, fields and array elements, not on properties. Each
	/// axis passes its count, spacing and direction together, u first.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GridByArray")]
	internal static extern bool PTC_GridByArray(ref Rhino.Geometry.Point3d basePt, int uNum, double uSpacing, ref Vector3d uDir, int vNum, double vSpacing, ref Vector3d vDir, /*Grid**/IntPtr grid);

	/// <summary>
	/// Spacing per axis comes from a handle to a native double array, not from a single double as
	/// in PTC_GridByArray. A zoffset array handle is passed before the grid.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GridByVarDisArray")]
	internal static extern bool PTC_GridByVarDisArray(ref Rhino.Geometry.Point3d basePt, int uNum, /*ON_SimpleArray<double>**/IntPtr uDis, ref Vector3d uDir, int vNum, /*ON_SimpleArray<double>**/IntPtr vDis, ref Vector3d vDir, /*ON_SimpleArray<double>**/IntPtr zoffset, /*grid**/IntPtr grid);

	/// <summary>
	/// basePt and gBasePt are adjacent ref Point3d arguments, so swapping them compiles. The
	/// doubles rDis and pAngle come before the ints rNum and pNum, and fullCircle is a one-byte
	/// flag.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GridByPolarArray")]
	internal static extern bool PTC_GridByPolarArray(ref Rhino.Geometry.Point3d basePt, ref Rhino.Geometry.Point3d gBasePt, ref Vector3d axis, ref Vector3d pDir, double rDis, double pAngle, int rNum, int pNum, [MarshalAs(UnmanagedType.U1)] bool fullCircle, /*Grid**/IntPtr grid);

	/// <summary>
	/// count must equal points.Length. dir goes by ref, while num and dis are plain values.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GridByExtrudePlanar")]
	internal static extern bool PTC_GridByExtrudePlanar(int count, Rhino.Geometry.Point3d[] points, ref Vector3d dir, int num, double dis, /*Grid**/IntPtr grid);

	/// <summary>
	/// Like PTC_GridByExtrudePlanar, but it adds a ref basePt and takes an angle and a one-byte
	/// fullCircle flag instead of a distance.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GridByExtrudePolar")]
	internal static extern bool PTC_GridByExtrudePolar(int count, Rhino.Geometry.Point3d[] points, ref Rhino.Geometry.Point3d basePt, ref Vector3d dir, int num, double angle, [MarshalAs(UnmanagedType.U1)] bool fullCircle, /*Grid**/IntPtr grid);

	/// <summary>
	/// Takes two handles to native curve pointer arrays, uCurves then vCurves, followed by the
	/// grid.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GridBy2DCurves")]
	internal static extern bool PTC_GridBy2DCurves(/*ON_SimpleArray<ON_Curve*>**/IntPtr uCurves, /*ON_SimpleArray<ON_Curve*>**/IntPtr vCurves, /*Grid**/IntPtr grid);


	/// <summary>
	/// Returns a raw IntPtr rather than a bool. Nothing here wraps or frees that pointer, so the
	/// receiving code decides its lifetime.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_SurfaceByGrid")]
	internal static extern IntPtr PTC_SurfaceByGrid(/*Grid**/IntPtr grid, [MarshalAs(UnmanagedType.U1)] bool through);

  /// <summary>
  /// The grid comes first, then handles annotated as a line array (wires) and a brep pointer array
  /// (cells).
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  [DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_BoxPaneling")]
  internal static extern bool PTC_BoxPaneling(/*Grid**/IntPtr grid, /*ON_SimpleArray<ON_Line>**/IntPtr wires, /*ON_SimpleArray<ON_Brep*>**/IntPtr cells);

  /// <summary>
  /// Takes two grids, followed by line, brep and mesh array handles, in that order.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  [DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_Box3DPaneling")]
  internal static extern bool PTC_Box3DPaneling(/*Grid**/IntPtr grid1, /*Grid**/IntPtr grid2, /*ON_SimpleArray<ON_Line>**/IntPtr wires, /*ON_SimpleArray<ON_Brep*>**/IntPtr cells, /*ON_SimpleArray<ON_Mesh*>**/IntPtr meshes);

  /// <summary>
  /// xList, yList and zList are [In, Out] int arrays, each preceded by its count, and each count
  /// must equal that array's Length. Each one-byte flag, bCalcEdges and bCalcFaces, sits directly
  /// before the handle it pairs with.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  [DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_Connector3DPaneling")]
  internal static extern bool PTC_Connector3DPaneling(/*Grid**/IntPtr grid0, /*Grid**/IntPtr grid1, [MarshalAs(UnmanagedType.U1)] bool bCalcEdges, /*ON_SimpleArray<ON_Line>**/IntPtr lineEdges, [MarshalAs(UnmanagedType.U1)] bool bCalcFaces, /*ON_SimpleArray<ON_Polyline*>**/IntPtr lineFaces, int shiftX, int shiftY, int countX, [In, Out] int[] xList, int countY, [In, Out] int[] yList, int countZ, [In, Out] int[] zList);

	/// <summary>
	/// count must equal points.Length. disMin precedes disMax, and both are doubles, so reversing
	/// them compiles.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_FindNormalizedGrid_Points")]
	internal static extern bool PTC_FindNormalizedGrid_Points(/*Grid**/IntPtr inGrid, /*Grid**/IntPtr weightGrid, int count, Rhino.Geometry.Point3d[] points, double disMin, double disMax);

	/// <summary>
	/// Takes the same shape as the _Points variant, but the points are replaced by a single crvs
	/// handle annotated as an ON_RTreeEx.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_FindNormalizedGrid_Curves")]
	internal static extern bool PTC_FindNormalizedGrid_Curves(/*Grid**/IntPtr inGrid, /*Grid**/IntPtr weightGrid, /*ON_RTreeEx**/IntPtr crvs, double disMin, double disMax);

	/// <summary>
	/// This shuffle variant puts wGrid before magnitude. Every other PTC_ShuffleGrid declaration
	/// puts magnitude before wGrid, so copying a call from a sibling variant shifts the arguments.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_ShuffleGrid_Weights")]
	internal static extern bool PTC_ShuffleGrid_Weights(/*Grid**/IntPtr grid, /*ON_Surface**/IntPtr srf, /*Grid**/IntPtr wGrid, double magnitude);

	/// <summary>
	/// The one-byte towards flag comes before magnitude, and the weight grid comes last.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_ShuffleGrid_Gauss")]
	internal static extern bool PTC_ShuffleGrid_Gauss(/*Grid**/IntPtr grid, /*ON_Surface**/IntPtr srf, [MarshalAs(UnmanagedType.U1)] bool towards, double magnitude, /*Grid**/IntPtr wGrid);

	/// <summary>
	/// Its signature is identical to PTC_ShuffleGrid_Gauss; only the export name differs.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_ShuffleGrid_Mean")]
	internal static extern bool PTC_ShuffleGrid_Mean(/*Grid**/IntPtr grid, /*ON_Surface**/IntPtr srf, [MarshalAs(UnmanagedType.U1)] bool towards, double magnitude, /*Grid**/IntPtr wGrid);

	/// <summary>
	/// count must equal points.Length. It is passed between the surface handle and the points
	/// array.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_ShuffleGrid_Points")]
	internal static extern bool PTC_ShuffleGrid_Points(/*Grid**/IntPtr grid, /*ON_Surface**/IntPtr srf, int count, Rhino.Geometry.Point3d[] points, [MarshalAs(UnmanagedType.U1)] bool towards, double magnitude, /*Grid**/IntPtr wGrid);

	/// <summary>
	/// Takes aCrvs as an ON_RTreeEx handle in the slot where the _Points variant takes its count
	/// and array.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_ShuffleGrid_Curves")]
	internal static extern bool PTC_ShuffleGrid_Curves(/*Grid**/IntPtr grid, /*ON_Surface**/IntPtr srf, /*ON_RTreeEx**/IntPtr aCrvs, [MarshalAs(UnmanagedType.U1)] bool towards, double magnitude, /*Grid**/IntPtr wGrid);

	/// <summary>
	/// dir goes by ref, ahead of the towards flag.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_ShuffleGrid_Vector")]
	internal static extern bool PTC_ShuffleGrid_Vector(/*Grid**/IntPtr grid, /*ON_Surface**/IntPtr srf, ref Vector3d dir, [MarshalAs(UnmanagedType.U1)] bool towards, double magnitude, /*Grid**/IntPtr wGrid);

	/// <summary>
	/// Has no towards flag; only magnitude and the weight grid follow the surface.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_ShuffleGrid_Random")]
	internal static extern bool PTC_ShuffleGrid_Random(/*Grid**/IntPtr grid, /*ON_Surface**/IntPtr srf, double magnitude, /*Grid**/IntPtr wGrid);

	/// <summary>
	/// Takes dir by ref and has no towards flag, unlike PTC_ShuffleGrid_Vector.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_ShuffleGrid_DraftAngle")]
	internal static extern bool PTC_ShuffleGrid_DraftAngle(/*Grid**/IntPtr grid, /*ON_Surface**/IntPtr srf, ref Vector3d dir, double magnitude, /*Grid**/IntPtr wGrid);

	/// <summary>
	/// bbox goes by ref as a BoundingBox struct. After the shift and base ints come the one-byte
	/// pull flag, two handles annotated as IMapping, and the output geometry array.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GenerateCustom3DPattern")]
	internal static extern bool PTC_GenerateCustom3DPattern(/*ON_Geometry*/IntPtr geom, ref BoundingBox bbox, /*Grid**/IntPtr grid0, /*Grid**/IntPtr grid1, int shiftX, int shiftY, int baseX, int baseY, [MarshalAs(UnmanagedType.U1)] bool pull, /*IMapping**/IntPtr srf0, /*IMapping**/IntPtr srf1, /*ON_Array<ON_Geometry*>**/IntPtr outGeoms);

	/// <summary>
	/// The same as PTC_GenerateCustom3DPattern except that the first argument is a geometry list
	/// handle.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GenerateCustom3DPattern_List")]
	internal static extern bool PTC_GenerateCustom3DPattern_List(/*ON_ArrayGeometry**/IntPtr geomList, ref BoundingBox bbox, /*Grid**/IntPtr grid0, /*Grid**/IntPtr grid1, int shiftX, int shiftY, int baseX, int baseY, [MarshalAs(UnmanagedType.U1)] bool pull, /*IMapping**/IntPtr srf0, /*IMapping**/IntPtr srf1, /*ON_Array<ON_Geometry*>**/IntPtr outGeoms);

	/// <summary>
	/// bboxs is an [In, Out] BoundingBox array whose length must be passed as boxCount. It adds a
	/// weight grid, and it is the only generator here that ends with a tol double.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GenerateCustom3DPatternVar_List")]
	internal static extern bool PTC_GenerateCustom3DPatternVar_List(/*ON_ClassTreeList**/IntPtr geomTree, int boxCount, [In, Out] BoundingBox[] bboxs, /*Grid**/IntPtr grid0, /*Grid**/IntPtr grid1, /*Grid**/IntPtr wGrid, int shiftX, int shiftY, int baseX, int baseY, [MarshalAs(UnmanagedType.U1)] bool pull, /*IMapping**/IntPtr srf0, /*IMapping**/IntPtr srf1, /*ON_Array<ON_Geometry*>**/IntPtr outGeoms, double tol);

	/// <summary>
	/// Each bounding box array has its own count: sboxCount goes with startBboxs and eboxCount with
	/// endBboxs. Each count must equal its array's Length.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GenerateCustom3DPatternVar_Mean")]
	internal static extern bool PTC_GenerateCustom3DPatternVar_Mean(/*ON_ArrayGeometry**/IntPtr geomStartList, /*ON_ArrayGeometry**/IntPtr geomEndList, int sboxCount, [In, Out] BoundingBox[] startBboxs, int eboxCount, [In, Out] BoundingBox[] endBboxs, /*Grid**/IntPtr grid0, /*Grid**/IntPtr grid1, /*Grid**/IntPtr wGrid, int shiftX, int shiftY, int baseX, int baseY, [MarshalAs(UnmanagedType.U1)] bool pull, /*IMapping**/IntPtr srf0, /*IMapping**/IntPtr srf1, /*ON_Array<ON_Geometry*>**/IntPtr outGeoms);

	/// <summary>
	/// The two one-byte flags are ordered u then v.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GridDir")]
	internal static extern bool PTC_GridDir(/*Grid**/IntPtr grid, [MarshalAs(UnmanagedType.U1)] bool uReverse, [MarshalAs(UnmanagedType.U1)] bool vReverse);

	/// <summary>
	/// The grid comes first, then a brep handle and the unum and vnum ints.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_GridDensity")]
	internal static extern bool PTC_GridDensity(/*Grid**/IntPtr grid, /*ON_Brep**/IntPtr baseBrep, int unum, int vnum);

	/// <summary>
	/// Mirrors PTC_Connector3DPaneling without the second grid and the z list. The face flag
	/// parameter is named balcFaces as it stands. countX and countY must equal the lengths of xList
	/// and yList.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_ConnectorPaneling")]
	internal static extern bool PTC_ConnectorPaneling(/*Grid**/IntPtr grid, [MarshalAs(UnmanagedType.U1)] bool bCalcEdges, /*ON_SimpleArray<ON_Line>**/IntPtr lineEdges, [MarshalAs(UnmanagedType.U1)] bool balcFaces, /*ON_SimpleArray<ON_Polyline*>**/IntPtr lineFaces, int shiftX, int shiftY, int countX, [In, Out] int[] xList, int countY, [In, Out] int[] yList);

	/// <summary>
	/// mode is a plain int with no meaning defined on this side.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_TrimGrid")]
	internal static extern bool PTC_TrimGrid(/*Grid**/IntPtr grid, /*ON_Brep**/IntPtr srfBrep, int mode);

	/// <summary>
	/// Returns an int rather than a bool and takes sixteen arguments. Four ref Point3d values come
	/// in a row, and the regid and flip flags are one byte each. xLength and yLength are the final
	/// two ints.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_OrientToGrid")]
	internal static extern int PTC_OrientToGrid(/*ON_RTreeEx**/IntPtr objs, /*ON_RTreeEx**/IntPtr outObjs, ref Rhino.Geometry.Point3d basePt, ref Rhino.Geometry.Point3d xPt, ref Rhino.Geometry.Point3d yPt, ref Rhino.Geometry.Point3d refPt, /*Grid**/IntPtr grid, [MarshalAs(UnmanagedType.U1)] bool regid, int shiftX, int shiftY, int baseX, int baseY, /*ON_Brep**/IntPtr baseBrep, [MarshalAs(UnmanagedType.U1)] bool flip, int xLength, int yLength);


	/// <summary>
	/// panelShape is an int, and the brep handle sits between it and the borders array.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_PanelGrid")]
	internal static extern bool PTC_PanelGrid(/*Grid**/IntPtr grid, int panelShape, /*ON_Brep**/IntPtr srf, /*ON_SimpleArray<ON_Polyline*>**/IntPtr borders);

	/// <summary>
	/// Here the brep comes before the grid, the reverse of the other PTC_PanelGrid declarations.
	/// The handle named devArr is annotated as an ON_2dex array.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_PanelGrid_FlatFaces")]
	internal static extern bool PTC_PanelGrid_FlatFaces(/*ON_Brep**/IntPtr brep, /*Grid**/IntPtr grid, /*ON_SimpleArray<ON_Brep*>**/IntPtr flatFaces, int method, /*ON_SimpleArray<ON_2dex>**/IntPtr devArr);

	/// <summary>
	/// Its signature matches PTC_PanelGrid; only the export name and the last parameter's name
	/// differ.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_PanelGrid_Faces")]
	internal static extern bool PTC_PanelGrid_Faces(/*Grid**/IntPtr grid, int panelShape, /*ON_Brep**/IntPtr srf, /*ON_SimpleArray<ON_Polyline*>**/IntPtr faces);

	/// <summary>
	/// Takes only a grid handle.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_ConvertToDiamondGrid")]
	internal static extern bool PTC_ConvertToDiamondGrid(/*Grid**/IntPtr grid);

	/// <summary>
	/// direction, overlap and start are three adjacent ints, so their order is not checked at
	/// compile time.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_CloseGrid")]
	internal static extern bool PTC_CloseGrid(/*Grid**/IntPtr grid, int direction, int overlap, int start);

	/// <summary>
	/// Takes four handles: an input grid, a brep, a disGrid and an outGrid.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_OffsetGridVariable")]
	internal static extern bool PTC_OffsetGridVariable(/*Grid**/IntPtr grid, /*ON_Brep**/IntPtr brep, /*Grid**/IntPtr disGrid, /*Grid**/IntPtr outGrid);

	/// <summary>
	/// Like PTC_OffsetGridVariable, but a single dis double replaces the disGrid handle.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("PT_SDK", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTC_OffsetGridFixed")]
	internal static extern bool PTC_OffsetGridFixed(/*Grid**/IntPtr grid, /*ON_Brep**/IntPtr brep, double dis, /*Grid**/IntPtr outGrid);

	/// <summary>
	/// Returns a new native handle. Nothing on the managed side frees it, so the caller must
	/// eventually pass it to PT_PolylineArrayDelete.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_PolylineArrayNew")]
	internal static extern /*ONCLASS_PolylineArray**/IntPtr PT_PolylineArrayNew();

	/// <summary>
	/// count must equal points.Length. The array is [In, Out], so any native writes are copied
	/// back.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_PolylineArrayAdd")]
	internal static extern void PT_PolylineArrayAdd(/*ONCLASS_PolylineArray**/IntPtr pClassArrayPolylines, int count, [In, Out]Rhino.Geometry.Point3d[] points);

	/// <summary>
	/// Pass only a handle from PT_PolylineArrayNew. Nothing here records whether a handle has
	/// already been deleted.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_PolylineArrayDelete")]
	internal static extern void PT_PolylineArrayDelete(/*ONCLASS_PolylineArray**/IntPtr pClassArrayPolylines);

	/// <summary>
	/// Creates a list-of-point-arrays handle. Pair it with PT_PointList_Delete, since no managed
	/// wrapper here releases it.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_PointList_New")]
	internal static extern /*ONCLASS_ArrayPointArray**/IntPtr PT_PointList_New();

	/// <summary>
	/// count must equal points.Length.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_PointList_Append")]
	internal static extern void PT_PointList_Append(/*ONCLASS_ArrayPointArray**/IntPtr pClassArrayPointArray, int count, Rhino.Geometry.Point3d[] points);

	/// <summary>
	/// Takes a handle from PT_PointList_New. Nothing here tracks whether that handle is still live.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_PointList_Delete")]
	internal static extern void PT_PointList_Delete(/*ONCLASS_ArrayPointArray**/IntPtr pClassArrayPointArray);

	/// <summary>
	/// Gives the number of entries in the list. Valid indexes for ItemCount and CopyValues are
	/// expected to run from 0 to one less than this count.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_PointList_Count")]
	internal static extern int PT_PointList_Count(/*const ONCLASS_ArrayPointArray**/IntPtr pConstClassArrayPointArray);

	/// <summary>
	/// Gives the number of points at one index, which is the size the caller allocates before
	/// CopyValues. For example, if it returns 5 for index 2, the caller allocates a Point3d[5].
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_PointList_ItemCount")]
	internal static extern int PT_PointList_ItemCount(/*const ONCLASS_ArrayPointArray**/IntPtr pConstClassArrayPointArray, int index);

	/// <summary>
	/// valueLength must equal points.Length, and the [In, Out] array receives the copied points.
	/// Continuing the example, call it with index 2, valueLength 5 and a Point3d[5].
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_PointList_CopyValues")]
	internal static extern void PT_PointList_CopyValues(/*const ONCLASS_ArrayPointArray**/IntPtr pConstClassArrayPointArray, int index, int valueLength, [In, Out] Rhino.Geometry.Point3d[] points);

	/// <summary>
	/// Creates a list-of-double-arrays handle. Pair it with PT_DoubleList_Delete, since no managed
	/// wrapper here releases it.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_DoubleList_New")]
	internal static extern /*ONCLASS_ArrayDoubleArray**/IntPtr PT_DoubleList_New();

	/// <summary>
	/// count must equal values.Length.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_DoubleList_Append")]
	internal static extern void PT_DoubleList_Append(/*ONCLASS_ArrayDoubleArray**/IntPtr pClassArrayDoubleArray, int count, [In, Out]double[] values);

	/// <summary>
	/// Takes a handle from PT_DoubleList_New. Nothing here tracks whether that handle is still
	/// live.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_DoubleList_Delete")]
	internal static extern void PT_DoubleList_Delete(/*ONCLASS_ArrayDoubleArray**/IntPtr pClassArrayDoubleArray);

	/// <summary>
	/// Gives the number of entries in the list, which bounds the index passed to ItemCount and
	/// CopyValues.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_DoubleList_Count")]
	internal static extern int PT_DoubleList_Count(/*const ONCLASS_ArrayDoubleArray**/IntPtr pConstClassArrayDoubleArray);

	/// <summary>
	/// Gives the length of one entry, which sizes the double[] passed to CopyValues.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_DoubleList_ItemCount")]
	internal static extern int PT_DoubleList_ItemCount(/*const ONCLASS_ArrayDoubleArray**/IntPtr pConstClassArrayDoubleArray, int index);

	/// <summary>
	/// valueLength must equal values.Length. For example, an entry with ItemCount 3 needs a
	/// double[3] and a valueLength of 3.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_DoubleList_CopyValues")]
	internal static extern void PT_DoubleList_CopyValues(/*const ONCLASS_ArrayDoubleArray**/IntPtr pConstClassArrayDoubleArray, int index, int valueLength, [In, Out]double[] values);

	/// <summary>
	/// Creates a curve list handle. Pair it with PT_CurveList_Delete.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_CurveList_New")]
	internal static extern /*ONCLASS_ArrayCurveArray**/IntPtr PT_CurveList_New();

	/// <summary>
	/// Appends from a handle to a native array of const curve pointers, not from a managed array,
	/// so no count argument is needed.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_CurveList_Append")]
	internal static extern void PT_CurveList_Append(/*ONCLASS_ArrayCurveArray**/IntPtr pClassArrayCurveArray, /*const ON_SimpleArray<const ON_Curve*>**/IntPtr pConstSimpleArrayCurves);

	/// <summary>
	/// Takes a handle from PT_CurveList_New.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_CurveList_Delete")]
	internal static extern void PT_CurveList_Delete(/*ONCLASS_ArrayCurveArray**/IntPtr pClassArrayCurveArray);

	/// <summary>
	/// Creates a geometry list handle. Pair it with PT_GeometryList_Delete.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_GeometryList_New")]
	internal static extern /*ONCLASS_ArrayConstGeometryArray**/IntPtr PT_GeometryList_New();

	/// <summary>
	/// Like PT_CurveList_Append, it takes a handle to a native array of const pointers instead of a
	/// managed array.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_GeometryList_Append")]
	internal static extern void PT_GeometryList_Append(/*ONCLASS_ArrayConstGeometryArray**/IntPtr pClassArrayConstGeometryArray, /*const ON_SimpleArray<const ON_Geometry*>**/IntPtr pConstSimpleArrayConstGeometry);

	/// <summary>
	/// Takes a handle from PT_GeometryList_New. Nothing here tracks whether that handle is still
	/// live.
	/// </summary>
	[DllImport("PT_SDK", CallingConvention=CallingConvention.Cdecl, EntryPoint="PT_GeometryList_Delete")]
	internal static extern void PT_GeometryList_Delete(/*ONCLASS_ArrayConstGeometryArray**/IntPtr pClassArrayConstGeometryArray);
}
