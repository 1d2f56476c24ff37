// Stand-in for the host SDK: Rhino.Runtime.InteropWrappers.RhinoDib, a device-independent bitmap of the
// native core. There is no native core here: no bitmap is behind any pointer.
using System;

namespace Rhino.Runtime.InteropWrappers
{
  public static class RhinoDib
  {
    public static System.Drawing.Bitmap ToBitmap(IntPtr rhinoDib, bool topDown) => null;
  }
}
