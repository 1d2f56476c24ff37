using System;
using System.Runtime.InteropServices;

/// <summary>
/// The const members are copied into every calling assembly at compile time, so changing one needs
/// those callers rebuilt. The static readonly Guid fields are instead read at run time.
/// </summary>
internal static class RhinoBuildConstants
{
  /// <summary>
  /// Nothing derives the short strings or the integer fields from this full string. A version
  /// change must edit MAJOR_MINOR_VERSION_STRING, MAJOR_VERSION_STRING, MAJOR_VERSION and
  /// MINOR_VERSION by hand to keep them in step.
  /// </summary>
  public const string VERSION_STRING = "9.3.26326.06001";
  public const string MAJOR_MINOR_VERSION_STRING = "9.3";
  public const string MAJOR_VERSION_STRING = "9";
  /// <summary>
  /// RegistryRoot is built from this value, so changing it moves the registry key.
  /// </summary>
  public const int MAJOR_VERSION = 9;
  public const int MINOR_VERSION = 3;
  /// <summary>
  /// The build time is kept as separate integer fields, not as one DateTime, so each part stays
  /// usable as a compile-time constant.
  /// </summary>
  public const int YEAR = 2026;
  public const int MONTH = 11;
  public const int DAY_OF_MONTH = 22;
  public const int HOUR = 6;
  public const int MINUTE = 0; 
  /// <summary>
  /// Plain build switches, readable by callers as compile-time booleans.
  /// </summary>
  public const bool PRE_RELEASE = false;
  public const bool USE_COMMERCIAL_LICENSE = true;
  public const string GoogleAnalyticsRhinoTrackingID = "UA-000000-0";
  /// <summary>
  /// Only the major version goes into the key, with ".0" appended, so every minor release of one
  /// major version shares the same registry root; for MAJOR_VERSION 9 this gives
  /// Software\TelteRa\Rhinoceros\9.0.
  /// </summary>
  public static string RegistryRoot { get {return string.Format("Software\\TelteRa\\Rhinoceros\\{0}.0",MAJOR_VERSION);}}

  /// <summary>Rhino license GUIDs constant</summary>
  public static readonly System.Guid LICENSE_GUID_V7_COMMERCIAL = new System.Guid("59FF75C9-9C71-4EF8-A290-6B590F3FC63A");
  /// <summary>
  /// The license GUIDs are parsed from their text form once, when the class is first initialised.
  /// </summary>
  public static readonly System.Guid LICENSE_GUID_V8_COMMERCIAL = new System.Guid("868C63F5-3760-4A45-8600-5399CC57B47C");
  public static readonly System.Guid LICENSE_GUID_V9_COMMERCIAL = new System.Guid("953A29B7-895D-4389-9374-F5106F10D17D");
  public static readonly System.Guid LICENSE_GUID_V6_WIP = new System.Guid("06BB1079-5A56-47A1-AD6D-0B45183D894B");
  /// <summary>
  /// Static initialisers run in textual order, so these aliases must stay below the fields they
  /// copy; placed above them they would read Guid.Empty. Guid is a value type, so each alias holds
  /// its own copy of the value.
  /// </summary>
  public static readonly System.Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V9_COMMERCIAL;
  public static readonly System.Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V8_COMMERCIAL;
}

/// <summary>
/// Only static extern declarations using the Cdecl calling convention. The library name has no
/// extension or path, so the runtime's native loader resolves it when a method is first called.
/// </summary>
internal class UnsafeNativeMethods
{
  /// <summary>
  /// Returns a handle to a new native options object; the IntPtr does not free itself, so the
  /// handle has to reach DeleteIgesOptions.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern IntPtr CreateIgesOptions();
  /// <summary>
  /// Builds a second native options object from src, giving an independent handle that also needs
  /// its own DeleteIgesOptions.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern IntPtr CreateIgesOptionsFromIgesOptions(IntPtr src);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void DeleteIgesOptions(IntPtr src);
  /// <summary>
  /// LPWStr marshals the managed string as a null-terminated UTF-16 buffer that exists only for the
  /// call.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetName(IntPtr pOptions, [MarshalAs(UnmanagedType.LPWStr)] string lpsName);
  /// <summary>
  /// The integer setters pass raw codes straight through; no range check happens on the managed
  /// side.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetVersion(IntPtr pOptions, int ver);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetEol(IntPtr pOptions, int n);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetScale(IntPtr pOptions, double s);
  /// <summary>
  /// U1 marshals bool as a single byte to match a one-byte native bool; the default would be a
  /// four-byte value. Every bool setter and getter below uses the same rule, so a new entry point
  /// must as well.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetHideDependentObjects(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetDoublesUseE(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetNoZerosInTSection(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  /// <summary>
  /// Point objects, surfaces, polysurfaces, meshes and solids travel as plain int codes, and their
  /// meaning is defined by the native side.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetPointObjects(IntPtr pOptions, int po);
  /// <summary>
  /// The curve degree limit goes across as an int; MaxSurfaceDegree is its surface counterpart.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetCurveMaxDegree(IntPtr pOptions, int md);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetCompositeCurvesAsSingleBsplines(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetSimplifyCurves(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetFitRationalCurves(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetClampCurveEndKnots(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetUseParentLabelOnCurves(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetForceBezierKnotsOnCurves(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetFlagDependentCurvesAs03(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetWriteNonPlanarUnitNormal(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b); 
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetSurfaces(IntPtr pOptions, int x);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetPolySurfaces(IntPtr pOptions, int x);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetMeshes(IntPtr pOptions, int x);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetMaxSurfaceDegree(IntPtr pOptions, int x);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetSolids(IntPtr pOptions, int x);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetSimplifySurfaces(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetFitRationalSurfaces(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetClampSurfaceEndKnots(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetUseParentLabelOnSurfaces(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetForceBezierKnotsOnSurfaces(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetFlagDependentSurfacesAs03(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetSplitClosedSurfaces(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetSplitBiPolarSurfaces(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetForceTrimmedSurfaces(IntPtr pOptions, [MarshalAs(UnmanagedType.U1)] bool b);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetCATIAVersion(IntPtr pOptions, int v);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsSetCATIA_TOLSIZE(IntPtr pOptions, double v);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesOptionsGetName(IntPtr pOptions, IntPtr pString);
  /// <summary>
  /// Each getter reads back the value its matching setter stored on the same handle.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern int IgesOptionsGetVersion(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern int IgesOptionsGetEol(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern double IgesOptionsGetScale(IntPtr pOptions);
  /// <summary>
  /// The return marshalling reads one byte as the result, matching the U1 rule used by the setters.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetHideDependentObjects(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetDoublesUseE(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetNoZerosInTSection(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern int IgesOptionsGetPointObjects(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern int IgesOptionsGetCurveMaxDegree(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetCompositeCurvesAsSingleBsplines(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetSimplifyCurves(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetFitRationalCurves(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetClampCurveEndKnots(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetWriteNonPlanarUnitNormal(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetUseParentLabelOnCurves(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetForceBezierKnotsOnCurves(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetFlagDependentCurvesAs03(IntPtr pOptions);
  /// <summary>
  /// These return the same int codes accepted by the matching setters.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern int IgesOptionsGetSurfaces(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern int IgesOptionsGetPolySurfaces(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern int IgesOptionsGetMeshes(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern int IgesOptionsGetMaxSurfaceDegree(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern int IgesOptionsGetSolids(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetSimplifySurfaces(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetFitRationalSurfaces(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetClampSurfaceEndKnots(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetUseParentLabelOnSurfaces(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetForceBezierKnotsOnSurfaces(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetFlagDependentSurfacesAs03(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetSplitClosedSurfaces(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetSplitBiPolarSurfaces(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IgesOptionsGetForceTrimmedSurfaces(IntPtr pOptions);
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern int IgesOptionsGetCATIAVersion(IntPtr pOptions);
  /// <summary>
  /// Returns the double given to IgesOptionsSetCATIA_TOLSIZE on that handle.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern double IgesOptionsGetCATIA_TOLSIZE(IntPtr pOptions);
  /// <summary>
  /// Takes no arguments and returns nothing, so it works without an options handle.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void CallIgesHelp();
  /// <summary>
  /// Hands an options handle to the native side and reports the one-byte result as a managed bool.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool SetIgesOptions(IntPtr pOptions);
  /// <summary>
  /// Sets header text and values for export without any options handle. The four strings are UTF-16
  /// and the units and string type are int codes. The tolerance is a double, and the two flags are
  /// one-byte bools.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern void IgesHeaderSetDetails([MarshalAs(UnmanagedType.LPWStr)] string strAuthor, [MarshalAs(UnmanagedType.LPWStr)] string strOrg, [MarshalAs(UnmanagedType.LPWStr)] string strSendID, [MarshalAs(UnmanagedType.LPWStr)] string strRecID, int Units, int StringType, double dTol, [MarshalAs(UnmanagedType.U1)] bool bNotesInStartSection, [MarshalAs(UnmanagedType.U1)] bool bRenderColorAsIgesColor);
  /// <summary>
  /// Writes the document behind pDoc to the UTF-16 file name using the settings on pOptions; the
  /// result comes back as a one-byte bool.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool WriteIGESFile([MarshalAs(UnmanagedType.LPWStr)] string lpsFileName, IntPtr pDoc, IntPtr pOptions);
  /// <summary>
  /// The layer name is passed by reference to one byte, so the native side gets the address of that
  /// byte. Passing ref to the first element of a byte array hands over the whole buffer, and the
  /// marshaller pins it for the call. No length is passed, so the buffer itself must carry whatever
  /// end marker the native side expects.
  /// </summary>
  [DllImport("IgesCoreLib", CallingConvention = CallingConvention.Cdecl)]
  internal static extern int IGESW_WriteLayer(int levelIndex, int colorIndex, ref byte sLayerName, IntPtr pIGESfile);

  /// <summary>
  /// The class is not declared static, so this private constructor is what stops instances from
  /// being created.
  /// </summary>
  private UnsafeNativeMethods()
  {
  }
}
