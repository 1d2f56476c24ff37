// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSUrlError, the codes of the URL
// loading system's errors.
namespace Foundation
{
  public enum NSUrlError : long
  {
    FileDoesNotExist = -1100
  }
}
