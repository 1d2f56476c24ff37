/*
 * Exposes the host's display scaling to managed code by forwarding each call to a native function,
 * so WinForms code scales pixel sizes the same way the native side does.
 */
namespace RhinoWindows.Forms;

using System.Drawing;
using Rhino.Runtime.InteropWrappers;

public class Dpi
{
  public static int DpiScale()
  {
    return UnsafeNativeMethods.RHC_RhinoDpiScale();
  }

  public static int ScreenDpi()
  {
    return UnsafeNativeMethods.RHC_RhinoScreenDpi();
  }

  public static bool DpiScaleIsOne()
  {
    return UnsafeNativeMethods.RHC_RhinoDpiScaleIsOne();
  }

  public static int ScaleInt(int x)
  {
    return UnsafeNativeMethods.RHC_RhinoDpiScaleInt(x);
  }

  public static Size ScaleSize(Size size)
  {
    // Width and height are scaled separately through the same native integer scaling used by
    // ScaleInt.
    var cx = UnsafeNativeMethods.RHC_RhinoDpiScaleInt(size.Width);
    var cy = UnsafeNativeMethods.RHC_RhinoDpiScaleInt(size.Height);
    return new Size(cx, cy);
  }

  public static Size TreeViewExpandIconSize(System.IntPtr windowHandle)
  {
    // 9 by 9 is only the starting value passed by reference; the native call fills in the icon
    // size for the given window.
    var cx = 9;
    var cy = 9;
    UnsafeNativeMethods.RHC_RhinoDpiTreeViewExpandIconSize(windowHandle, ref cx, ref cy, true);
    return new Size(cx, cy);
  }
}
