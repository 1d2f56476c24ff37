// Compile-only stand-in for part 020's calls into the host's native core (RhinoMac.UnsafeNativeMethods, not in
// the repository; compiled into RhinoMac): the core's macOS user-interface entry points (views made from
// nibs and their controllers, the semi-modal message loop, window styles, the text-field hook). The
// native core (RhCore.framework) is not here: every call throws PlatformNotSupportedException.
using System;

namespace RhinoMac
{
  static class UnsafeNativeMethods
  {
    static PlatformNotSupportedException NoCore => new PlatformNotSupportedException("macOS only: the host's native core is not here.");

    internal static void RUI_SetTextFieldWillReturnFieldEditorProc(PanelsServices.TextFieldWillReturnFiledEditorDelegate proc) => throw NoCore;
    internal static void RUI_ValueChanged(IntPtr controller, string propertyName) => throw NoCore;
    internal static IntPtr RUI_CreateView(string nib, Guid plugInId, string title, string identifier, IntPtr image, IntPtr window) => throw NoCore;
    internal static IntPtr RUI_GetView(IntPtr controller) => throw NoCore;
    internal static void RUI_ShowSemiModalMessageLoop(uint documentSerialNumber, IntPtr window) => throw NoCore;
    internal static bool RUI_MacFormStyle(IntPtr window, bool isKey) => throw NoCore;
  }
}
