/*
 * Declares P/Invoke signatures: SetParent comes from user32 with the default calling convention,
 * and all others come from the host's native core with Cdecl. Every bool crosses as a one-byte U1
 * value, matching a C++ bool rather than the four-byte Win32 BOOL that bool marshals to by
 * default.
 */
using System;
using System.Runtime.InteropServices;

namespace RhinoWindows
{
  /// <summary>
  /// Entry points of the host's native core library that this assembly calls.
  /// </summary>
  static class UnsafeNativeMethods
  {
    const string Lib = "rhcommon_c";

    [DllImport("user32.dll", EntryPoint = "SetParent")]
    internal static extern uint Win32_SetParent(IntPtr hwnd, IntPtr parent);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void RHC_ON_FPU_Init();

    /// <summary>
    /// Returns a context handle of the type that RHC_PushPickButtonShow takes back.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr RHC_PushPickButtonHide(IntPtr hWnd);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void RHC_PushPickButtonShow(IntPtr context);

    /// <summary>
    /// The colour goes in by value and the picked one comes back through result. The colorCallback
    /// delegate must stay referenced while native code may still call it, or the garbage collector
    /// can reclaim it.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int Rdk_Globals_ShowColorPickerEx(IntPtr hWnd, Rhino.Display.Color4f color, [MarshalAs(UnmanagedType.U1)] bool allowAlpha, ref Rhino.Display.Color4f result, IntPtr namedColorList, Rhino.UI.Dialogs.OnColorChangedEvent colorCallback);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int RHC_RhinoDpiScale();

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int RHC_RhinoScreenDpi();

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool RHC_RhinoDpiScaleIsOne();

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int RHC_RhinoDpiScaleInt(int x);

    /// <summary>
    /// cx and cy go in and come back by reference.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void RHC_RhinoDpiTreeViewExpandIconSize(IntPtr hWnd, ref int cx, ref int cy, [MarshalAs(UnmanagedType.U1)] bool scale);

    /// <summary>
    /// The name comes back through pString, a native string object the caller supplies, not as a
    /// return value.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void RHC_RhGetApplicationName(IntPtr pString);

    /// <summary>
    /// CharSet.Unicode makes the string cross as UTF-16 for the length of the call.
    /// </summary>
    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    internal static extern void RHC_RhSetApplicationName(string name);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void CRhinoGetPoint_SetGetPointCursor(IntPtr pGetPoint, IntPtr hCursor);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void RHC_RhSetWindowCaptionColor(IntPtr hWnd, [MarshalAs(UnmanagedType.U1)] bool active);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void CRhinoApp_GetRhinoSchemeRegistryPath([MarshalAs(UnmanagedType.U1)] bool fullPath, IntPtr pString);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool CRhCmnObjectPropertiesDialogPage_UpdateScrollBars(IntPtr pPage, int width, int height);
  }
}
