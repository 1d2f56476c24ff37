// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.Messaging, raw Objective-C message
// sends (objc_msgSend), which need the Objective-C runtime.
namespace Eto.Mac
{
  public static class Messaging
  {
    public static void void_objc_msgSend_bool(IntPtr receiver, IntPtr selector, bool arg1) => throw MacOnly.Error;
  }
}
