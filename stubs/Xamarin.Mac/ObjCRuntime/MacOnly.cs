// Compile-only stand-in for the macOS bindings (Xamarin.Mac): the error every member that needs the
// Objective-C runtime throws. macOS is not here.
namespace ObjCRuntime
{
  internal static class MacOnly
  {
    public static PlatformNotSupportedException Error => new PlatformNotSupportedException("macOS only: the macOS bindings are a compile-only stand-in here.");
  }
}
