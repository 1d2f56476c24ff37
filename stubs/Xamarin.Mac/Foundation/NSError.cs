// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSError, an error of a domain
// with a code.
namespace Foundation
{
  public class NSError : NSObject
  {
    public NSError(NSString domain, nint code) { }

    public static NSString NSUrlErrorDomain => throw ObjCRuntime.MacOnly.Error;
  }
}
