// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSBundle, the application bundle.
namespace Foundation
{
  public class NSBundle : NSObject
  {
    public static NSBundle MainBundle => throw ObjCRuntime.MacOnly.Error;

    public string BundlePath { get; }
    public string PrivateFrameworksPath { get; }
  }
}
