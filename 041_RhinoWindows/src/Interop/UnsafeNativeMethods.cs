/*
 * Declares user32 imports that check whether a handle still names a window, test parent–child
 * links between windows, and destroy a window.
 */
using System;
using System.Runtime.InteropServices;

namespace RhinoWindows.Interop
{
  /// <summary>
  /// Win32 window functions used to check and destroy native windows.
  /// </summary>
  static class UnsafeNativeMethods
  {
    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool IsWindow(IntPtr hWnd);

    /// <summary>
    /// SetLastError lets Marshal.GetLastWin32Error read why DestroyWindow returned false.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool DestroyWindow(IntPtr hWnd);

    /// <summary>
    /// IsChild is also true for deeper descendants, not only direct children.
    /// </summary>
    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool IsChild(IntPtr hWndParent, IntPtr hWnd);
  }
}
