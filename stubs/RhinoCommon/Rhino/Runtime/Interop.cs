// Stand-in for the host SDK: Rhino.Runtime.Interop, pointers to the native core's objects. There is
// no native core here, so a geometry object, a document or write options have no native pointer (IntPtr.Zero).
using System;
using Rhino.Geometry;

namespace Rhino.Runtime
{
  public static class Interop
  {
    public static IntPtr NativeGeometryConstPointer(GeometryBase geometry) => geometry?.ConstPointer() ?? IntPtr.Zero;
    public static IntPtr NativeRhinoDocPointer(RhinoDoc doc) => IntPtr.Zero;
    /// <summary>No native getters here: zero.</summary>
    public static IntPtr NativeNonConstPointer(Rhino.Input.Custom.GetPoint getPoint) => IntPtr.Zero;
    public static IntPtr FileWriteOptionsConstPointer(FileIO.FileWriteOptions options) => IntPtr.Zero;
    /// <summary>No native object can stand behind a pointer here: nothing is wrapped (null).</summary>
    public static GeometryBase CreateFromNativePointer(IntPtr pGeometry) => null;
  }
}
