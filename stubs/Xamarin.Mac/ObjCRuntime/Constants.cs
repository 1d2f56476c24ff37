// Compile-only stand-in for the macOS bindings (Xamarin.Mac): ObjCRuntime.Constants, the paths of the
// system libraries that bindings import from.
namespace ObjCRuntime
{
  public static class Constants
  {
    public const string libobjcLibrary = "/usr/lib/libobjc.dylib";
  }
}
