/*
 * Declares P/Invoke entry points into the native ShapeMapLib library, all using cdecl. Geometry
 * goes in as native object pointers, while planes and lines pass as Rhino structs, some by ref.
 * The Handle and PlaceMapBorder calls hand back results as Guid ids, and the PlaceMapBorder calls
 * and SM_GetPointsOnTarget take such ids as input, so results chain between calls. Array outputs
 * are written through pointers the caller supplies.
 */
using System;
using System.Runtime.InteropServices;
using Rhino.Geometry;

namespace ShapeMap
{
    /// <summary>
    /// Represents an operating system native method.
    /// </summary>
    internal static class UnsafeNativeMethods
    {
        /// <summary>
        /// With no MarshalAs, the bool return is marshalled as a 4-byte Win32 BOOL, unlike the
        /// one-byte U1 returns declared below.
        /// </summary>
        [DllImport("ShapeMapLib", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
        public static extern bool ON_MeshTree_IntersectLine(IntPtr pMesh, ref Line line, IntPtr pPoints);

        [DllImport("ShapeMapLib", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
        public static extern int ON_Brep_VertexCount(IntPtr pConstBrep);

        /// <summary>
        /// The ref ints are filled in by the native side with the point and knot counts.
        /// </summary>
        [DllImport("ShapeMapLib", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ON_NurbsCurve_Inspect(IntPtr pConstCurve, ref int pointCount, ref int knotCount);

        [DllImport("ShapeMapLib", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
        public static extern IntPtr SM_Unwrap_Mesh(IntPtr mesh, int um, double s);

        /// <summary>
        /// Returns success and reports failure through errCode and the out Guid; the component
        /// treats errCode &gt;= 1 as failure.
        /// </summary>
        [DllImport("ShapeMapLib", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SM_Handle_Brep(IntPtr pBrep, ref Plane symmetry, int mode, double fineness, double fix, ref int errCode, out Guid uuid);

        /// <summary>
        /// Same as SM_Handle_Brep but has no fineness argument.
        /// </summary>
        [DllImport("ShapeMapLib", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SM_Handle_Mesh(IntPtr pMesh, ref Plane symmetry, int mode, double fix, ref int errCode, out Guid uuid);

        /// <summary>
        /// Takes a pointer to an array of Guid ids and returns no status.
        /// </summary>
        [DllImport("ShapeMapLib", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
        public static extern void SM_CleanCacheData(IntPtr pGuidArray);

        /// <summary>
        /// Takes the source id by value and returns a new id in newUuid; the point and plane are
        /// copied by value here, while the later border calls take theirs by ref.
        /// </summary>
        [DllImport("ShapeMapLib", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SM_PlaceMapBorder(Guid uuid, Point3d rPt, Plane plane, double scaleFact, IntPtr pCurves, out Guid newUuid);

        [DllImport("ShapeMapLib", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SM_PlaceMapBorder2Lines(Guid uuid, ref Line line1, ref Line line2, bool keepArea, IntPtr pCurves, out Guid newUuid);

        /// <summary>
        /// Its bool parameters have no MarshalAs, so they also marshal as 4-byte BOOLs; the int
        /// result is marshalled explicitly as a 4-byte integer.
        /// </summary>
        [DllImport("ShapeMapLib", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern int SM_GetPointsOnTarget(Guid uuid, IntPtr pInputPoints, IntPtr pOutputPoints, IntPtr pOutputNormals, bool pull, bool isFrom3dTo2d, double nsDomainMin, double nsDomainMax);

        [DllImport("ShapeMapLib", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SM_PlaceMapBorder2Planes(Guid uuid, ref Plane plane0, ref Plane plane1, double scale, IntPtr ptrCurvesArray, out Guid newUuid);

        [DllImport("ShapeMapLib", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = false, PreserveSig = true)]
        public static extern void SM_FreeString(IntPtr p);

        /// <summary>
        /// Default sequential layout makes this three consecutive 32-bit ints.
        /// </summary>
        public struct Date
        {
            public int year;
            public int month;
            public int day;
        };
    }
}
