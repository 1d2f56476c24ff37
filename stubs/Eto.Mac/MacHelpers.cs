// Compile-only stand-in for Eto.Mac (Eto's macOS platform): the helpers it adds to Eto.Forms
// (Eto.Forms.MacHelpers: the native view or window of an Eto control; Eto.Forms.MacOSHelpers: the field
// editor of a text field). They need AppKit.
using AppKit;

namespace Eto.Forms
{
  public static class MacHelpers
  {
    public static NSView ToNative(this Control control, bool attach = false) => throw Eto.Mac.MacOnly.Error;
    public static NSWindow ToNative(this Window window) => throw Eto.Mac.MacOnly.Error;
    public static void SetAutoAttach(this Control control, bool autoAttach) => throw Eto.Mac.MacOnly.Error;
  }

  public static class MacOSHelpers
  {
    public static NSText GetFieldEditor(IntPtr textField) => throw Eto.Mac.MacOnly.Error;
  }
}
