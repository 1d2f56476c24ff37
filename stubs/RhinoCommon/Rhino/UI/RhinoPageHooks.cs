// Stand-in for the host SDK: Rhino.UI.RhinoPageHooks, the native counterparts of options and properties pages.
// There are no native pages here: zero.
using System;

namespace Rhino.UI
{
  public static class RhinoPageHooks
  {
    public static IntPtr UnmanagedIRhinoPagePointerFromPage(object page) => IntPtr.Zero;
  }
}
